namespace Elvedex.RPM.CommonInterfaces
{
	/// <summary>
	/// The program's message boxes.
	/// </summary>
	public interface IMessageBoxService
	{
		void ShowWarning(string title, string message);
	}
}
