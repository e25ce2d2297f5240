/*
 * Holds the project's summary task, whose start and end widen lazily to cover every task.
 * ProjectTaskList sets IsDirty, and the next date read rescans the tasks.
 */
using System;
using System.Xml.Linq;

namespace MelleRa.ProjectModel
{
	public class TopProjectTask : ProjectTask
	{
		public TopProjectTask(XElement element, XElementSubElementNames names, XNamespace ns, XDocument doc, Project project)
			: base(element, names, ns, doc, project)
		{ }

		public bool IsDirty { get; set; }

		private bool _validating = false;
		public override DateTime StartDate
		{
			get
			{
				if (IsDirty)
					ValidateDates();
				return base.StartDate;
			}
			set
			{
				base.StartDate = value;
			}
		}

		public override DateTime EndDate
		{
			get
			{
				if (IsDirty)
					ValidateDates();
				return base.EndDate;
			}
			set
			{
				base.EndDate = value;
			}
		}

		public void ValidateDates()
		{
			// Stops reentry: the StartDate setter below runs UpdateFinish, which reads StartDate
			// and would land here again.
			if (_validating)
			{
				return;
			}

			try
			{
				_validating = true;
				if (IsDirty)
				{
					DateTime start = base.StartDate;
					DateTime end = base.EndDate;

					// Only widens the span: an own start on day 5 with a task starting on day 3
					// gives day 3. The span never shrinks.
					foreach (ProjectTask pt in this.Project.Tasks)
					{
						if (pt.StartDate < start)
							start = pt.StartDate;
						if (pt.EndDate > end)
							end = pt.EndDate;
					}
					base.StartDate = start;
					// Assigned after StartDate, because setting StartDate recomputes EndDate
					// through UpdateFinish.
					base.EndDate = end;
					// Cleared last, so dirtiness raised by the two setters above is dropped as
					// well.
					IsDirty = false;
				}
			}
			finally
			{
				_validating = false;
			}
		}
	}
}
