using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CommonServiceLocator;
using Elvedex.RPM.CommonInterfaces;
using Elvedex.RPM.Data.Models;
using Elvedex.RPM.DatabaseCash;
using Elvedex.RPM.Reports.AllTasks;
using Elvedex.RPM.Reports.BaseReport;
using Elvedex.RPM.Reports.FinishedTasks;
using Elvedex.RPM.Reports.OverdueTasks;
using Elvedex.RPM.Reports.ResourceTasks;
using Elvedex.RPM.Stubs;
using MelleRa.Windows.Controls.Gantt;

namespace RpmExample
{
	/// <summary>
	/// Does the RPM program's part: hands the services in through the service locator, then reads
	/// the cache and makes the task reports.
	/// Usage: RpmExample &lt;data file&gt; &lt;login&gt; &lt;resource id&gt; &lt;time&gt;
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 4)
			{
				Console.Error.WriteLine("RpmExample <data file> <login> <resource id> <time, e.g. 2013-08-06T08:00>");
				return 1;
			}
			var services = new Dictionary<Type, object>
			{
				{ typeof(IUserService), new XmlUserService(args[0], args[1]) },
				{ typeof(IMessageBoxService), new ConsoleMessageBoxService() }
			};
			ServiceLocator.SetLocatorProvider(() => new Locator(services));
			var resourceId = int.Parse(args[2]);
			var time = DateTime.Parse(args[3], CultureInfo.InvariantCulture);

			var user = CashResources.CurrentUser;
			Console.WriteLine("Current user: {0} {1} ({2})", user.ResourceId, user.Name, user.Login);
			Console.WriteLine("RPM admin: {0}", CashResources.IsCurrentUserRpmAdmin);
			Console.WriteLine("Departments:");
			PrintTree(CashResources.AllDepartments, "  ");
			Console.WriteLine("All resources: {0}", string.Join(", ", CashResources.AllResources.Select(r => r.ResourceId + " " + r.Name)));
			var resource = CashResources.GetResourceById(resourceId);
			Console.WriteLine(resource == null ? string.Format("Resource {0}: unknown", resourceId) : string.Format("Resource {0}: {1}", resourceId, resource.Name));
			Console.WriteLine("Is the current user: {0}", CashResources.IsCurrentUser(resource));

			var tasks = XDocument.Load(args[0]).Root.Element("tasks").Elements("task").Select(task => new Work
			{
				TaskInfo = new TaskInfo { Name = (string)task.Attribute("name") },
				StartTime = (DateTime)task.Attribute("start"),
				Duration = TimeSpan.Parse((string)task.Attribute("duration"), CultureInfo.InvariantCulture),
				RealStartTime = (DateTime?)task.Attribute("realStart"),
				RealEndTime = (DateTime?)task.Attribute("realEnd"),
				Resources = (string)task.Attribute("resources")
			}).ToList();
			PrintReport("All tasks", new AllTasksReport(tasks), tasks);
			PrintReport("Finished tasks", new FinishedTasksReport(tasks), tasks);
			PrintReport("Overdue tasks at " + args[3], new OverdueTasksReport(tasks) { CurrentTime = time }, tasks);
			PrintReport("Tasks of resource " + resourceId, new ResourceTasksReport(tasks, resource ?? new Resource { ResourceId = resourceId }), tasks);
			return 0;
		}

		private static void PrintTree(IEnumerable<Resource> resources, string indent)
		{
			foreach (var resource in resources)
			{
				Console.WriteLine("{0}{1} {2}", indent, resource.ResourceId, resource.Name);
				PrintTree(resource.Children, indent + "  ");
			}
		}

		private static void PrintReport(string title, ReportBase report, IEnumerable<Work> tasks)
		{
			Console.WriteLine("{0}: {1}", title, string.Join(", ", report.FilterTasks(tasks).Select(task => task.TaskInfo.Name)));
		}

		/// <summary>
		/// The program's service locator: hands out the registered service of each type.
		/// </summary>
		private class Locator : ServiceLocatorImplBase
		{
			private readonly Dictionary<Type, object> _services;

			public Locator(Dictionary<Type, object> services)
			{
				_services = services;
			}

			protected override object DoGetInstance(Type serviceType, string key)
			{
				return _services[serviceType];
			}

			protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
			{
				return new[] { _services[serviceType] };
			}
		}
	}
}
