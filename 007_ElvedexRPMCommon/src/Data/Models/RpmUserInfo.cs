namespace Elvedex.RPM.Data.Models
{
	/// <summary>
	/// The signed-in user as the RPM server describes them.
	/// </summary>
	public class RpmUserInfo
	{
		public int Id { get; set; }

		public string Login { get; set; }

		public string FullName { get; set; }

		public bool IsAdmin { get; set; }
	}
}
