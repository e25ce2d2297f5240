namespace MelleRa.ProjectModel
{
}
