// Stand-in for the RPM server that IUserService reads from (the real server can't be had here):
// it serves the users, the department tree and the RPM-admin flag from an XML data file.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Elvedex.RPM.CommonInterfaces;
using Elvedex.RPM.Data.Models;

namespace Elvedex.RPM.Stubs
{
	/// <summary>
	/// Answers for the user whose login it is given, from a file such as
	/// &lt;rpm&gt;&lt;users&gt;&lt;user id="12" login="petrov" fullName="..." admin="false" rpmAdmin="true"/&gt;&lt;/users&gt;
	/// &lt;resources&gt;&lt;resource id="1" name="..."&gt;&lt;resource id="12" login="petrov" name="..."/&gt;&lt;/resource&gt;&lt;/resources&gt;&lt;/rpm&gt;.
	/// </summary>
	public class XmlUserService : IUserService
	{
		private readonly string _dataFile;
		private readonly string _login;

		public XmlUserService(string dataFile, string login)
		{
			_dataFile = dataFile;
			_login = login;
		}

		public List<Resource> GetAllResources()
		{
			return XDocument.Load(_dataFile).Root.Element("resources").Elements("resource").Select(ToResource).ToList();
		}

		public RpmUserInfo GetCurrentUserInfo()
		{
			var user = CurrentUser();
			return new RpmUserInfo
			{
				Id = (int)user.Attribute("id"),
				Login = (string)user.Attribute("login"),
				FullName = (string)user.Attribute("fullName"),
				IsAdmin = (bool?)user.Attribute("admin") ?? false
			};
		}

		public bool GetCurrentUserRpmAdminStatus()
		{
			return (bool?)CurrentUser().Attribute("rpmAdmin") ?? false;
		}

		private XElement CurrentUser()
		{
			return XDocument.Load(_dataFile).Root.Element("users").Elements("user").Single(user => (string)user.Attribute("login") == _login);
		}

		private static Resource ToResource(XElement element)
		{
			return new Resource
			{
				ResourceId = (int)element.Attribute("id"),
				Login = (string)element.Attribute("login"),
				Name = (string)element.Attribute("name"),
				IsAdmin = (bool?)element.Attribute("admin") ?? false,
				Children = element.Elements("resource").Select(ToResource).ToList()
			};
		}
	}
}
