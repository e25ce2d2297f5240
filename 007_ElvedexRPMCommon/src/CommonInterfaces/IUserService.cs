using System.Collections.Generic;
using Elvedex.RPM.Data.Models;

namespace Elvedex.RPM.CommonInterfaces
{
	/// <summary>
	/// The RPM server's users and resources, as the program hands them in through the service
	/// locator.
	/// </summary>
	public interface IUserService
	{
		/// <summary>
		/// The top-level departments, with their employees beneath them.
		/// </summary>
		List<Resource> GetAllResources();

		RpmUserInfo GetCurrentUserInfo();

		bool GetCurrentUserRpmAdminStatus();
	}
}
