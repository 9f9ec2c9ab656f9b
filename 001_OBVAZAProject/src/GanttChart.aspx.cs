/*
 * Builds the XML for a Gantt chart of one project and hands it to the page through three hidden
 * inputs. On first load, Page_Load reads the project, its tasks and its task dependencies from the
 * CRM service and stores them as structs in shared ArrayLists. TaskCostAndDuration then adds
 * billing cost, job-based actual dates and hours to each task. CreateXML2 widens the date range,
 * lays out week and day rows, and writes the XML together with a width and height. That call order
 * matters, because each step reads what the step before it wrote. Failures are logged and not
 * rethrown.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Collections;
using System.Globalization;
using System.Web.UI.HtmlControls;



namespace OBVAZA.Project
{
	public partial class GanttChart : System.Web.UI.Page
	{
		/// <summary>
		/// Filled only at the end of CreateXML2. They stay empty when the page posts back, when the
		/// project has no tasks, or when building the XML throws.
		/// </summary>
		protected HtmlInputHidden txtXml;
		protected HtmlInputHidden txtWidth;
		protected HtmlInputHidden txtHeight;

		/// <summary>
		/// Set only by CreateXML2, so they keep their defaults (null and 0) whenever the chart is
		/// not built in this request.
		/// </summary>
		public string xmldata;
		public int width, height;


		#region Variables
		/// <summary>
		/// A new page instance serves each request, so this starts null. Page_Load creates it from
		/// the orgname query value.
		/// </summary>
		private CrmWrapper serviceWrapper;
		/// <summary>
		/// Taken from the id query value and later passed to the Guid constructor. Malformed text
		/// throws there and is caught by the general handler in Page_Load.
		/// </summary>
		private string ProjectId;
		/// <summary>
		/// Holds boxed ProjectTask structs in the order of the task query. A change to a task
		/// counts only after the modified copy is stored back at the same index.
		/// </summary>
		private ArrayList ProjectTaskList = new ArrayList();
		private ArrayList TaskDependencyList = new ArrayList();
		/// <summary>
		/// Gets copies of milestone tasks before costs are added. Later code reads only its Count,
		/// to decide whether a milestones block is written.
		/// </summary>
		private ArrayList MilestoneList = new ArrayList();
		/// <summary>
		/// Stays empty unless the project observes business closure days. Its items are read back
		/// as ClosureDays with a closeDate.
		/// </summary>
		private ArrayList Closures = new ArrayList();
		/// <summary>
		/// Kept in the user's date format. CreateXML2 may move it earlier and sets ProjectEndDate
		/// from the task dates.
		/// </summary>
		private string ProjectStartDate = "";
		private string ProjectEndDate = "";
		/// <summary>
		/// The user's date format string. Every date in this class is written and parsed with it
		/// under the invariant culture.
		/// </summary>
		private string format;
		private string projectname;
		/// <summary>
		/// Number of working days per week, 7 when the project leaves it unset. Any value outside 1
		/// to 7 is shaded like a five-day week.
		/// </summary>
		private int DaysInWeek;
		/// <summary>
		/// Stored in ViewState. When the key is missing, unboxing null to bool throws, and the
		/// catch turns that into false.
		/// </summary>
		private bool EnableBusinessClosure
		{
			get
			{
				try
				{
					return (bool)ViewState["Chart_businessclosure"];
				}
				catch (Exception)
				{
					return false;
				}
			}
			set
			{
				ViewState["Chart_businessclosure"] = value;
			}
		}
		/// <summary>
		/// Stored in ViewState with a fallback of 1 when the key is missing or holds another type.
		/// Stage_2 adds the Hours and Cost columns and the actual bars.
		/// </summary>
		private int ProjectStage
		{
			get
			{
				try
				{
					return (int)ViewState["Chart_stage"];
				}
				catch (Exception)
				{
					return 1;
				}
			}
			set
			{
				ViewState["Chart_stage"] = value;
			}
		}
		/// <summary>
		/// Stored in ViewState. A missing key returns null, because casting null to string does not
		/// throw. The empty string comes back only when the stored value is not a string.
		/// </summary>
		private string Currency
		{
			get
			{
				try
				{
					return (string)ViewState["Chart_currency"];
				}
				catch (Exception)
				{
					return "";
				}
			}
			set
			{
				ViewState["Chart_currency"] = value;
			}
		}
		/// <summary>
		/// Passed on to Expired.aspx when the subscription check fails.
		/// </summary>
		private string orgname="";

		#endregion

		#region Structures		
		/// <summary>
		/// One chart row. The date fields hold strings in the user's format. The actual dates stay
		/// null unless the task or its jobs provide them. cost and hours are ready-made display
		/// strings, acutualduration is the summed reported time of the task's jobs, and jobs is
		/// true once at least one job exists.
		/// </summary>
		struct ProjectTask
		{
			public string taskname;
			public string taskid;
			public int duration;
			public string startdate;
			public string enddate;
			public string actualstartdate;
			public string actualenddate;
			public bool milestone;
			public string cost;
			public string hours;
			public string phase;
			public int acutualduration;
			public bool jobs;
			
		}
		/// <summary>
		/// One dependency record. Missing task lookups become empty strings. The connectors read
		/// only taskid, dependentid and type, and they compare type with dependencytype values.
		/// </summary>
		struct DependentTask
		{
			public string taskid;
			public string taskname;
			public string dependentid;
			public string dependenttaskname;
			public string projectdependencytaskid;
			public string startdate;
			public int lag;
			public int daysfromstart;
			public int type;
		}	

		struct ClosureDays
		{
            public DateTime closeDate;
			public string name;
		}
		/// <summary>
		/// Sorts by start date. CompareTo casts its argument, so comparing with any other type
		/// throws InvalidCastException.
		/// </summary>
		private struct TaskNoDependent : IComparable
		{
			public DateTime startdate;

			public int CompareTo(object obj)
			{
                TaskNoDependent myObj = (TaskNoDependent)obj;
				return this.startdate.CompareTo(myObj.startdate);
			}
		}

		/// <summary>
		/// Sorts by sName using string.CompareTo, which is culture-sensitive. A null sName on the
		/// left side throws NullReferenceException.
		/// </summary>
		public struct MyStrcuture : IComparable  
		{     
			public string sName;
			public int CompareTo(object obj)
			{
				MyStrcuture myObj = (MyStrcuture)obj;
				return this.sName.CompareTo(myObj.sName);
			}       
		}
		#endregion	

		#region Page Events				
		/// <summary>
		/// Checks the subscription first, then, on the first GET with an id, loads the project
		/// settings, tasks and dependencies. It then calls TaskCostAndDuration and CreateXML2 in
		/// that order. Tasks are ordered by phase, so chart rows are grouped by phase name.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{			
			try
			{				
				// Always true on a fresh page instance, so the service, id and orgname are read
				// from the query string on every request.
				if (serviceWrapper == null)
				{
					serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
					ProjectId = Request.QueryString["id"];
					orgname = Request.QueryString["orgname"];
				}
				
				// Runs on postbacks too, before any project data is read.
				bool isExpired = ProjectHelper.CheckExpiry(serviceWrapper);
				if (isExpired)
				{
					// With false the thread is not aborted, so the return is what stops the rest
					// of Page_Load from running.
					Response.Redirect("Expired.aspx?orgname=" + orgname, false);
					return;
				}
				// Postbacks skip all loading, so nothing is rebuilt and the hidden fields are not
				// set again by this code.
				if (!Page.IsPostBack && ProjectId != "" && ProjectId != null)
				{					
					Currency = JobHelper.GetCurrencySymbol(serviceWrapper);
					ColumnSet retCol = new ColumnSet();
					// Only these attributes are requested. Any other attribute of the returned
					// project is left null.
					retCol.Attributes = new string[] { "obvaza_name", "obvaza_startdate", "obvaza_stage", "obvaza_daysinweek", "obvaza_observebusinessclosuredays" };
					// A missing record or a failed call raises a SoapException, which is logged by
					// the first handler together with its detail text.
					obvaza_q_project project = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new System.Guid(ProjectId), retCol);
					projectname = project.obvaza_name;
					format = JobHelper.UserDateFormatString(serviceWrapper);
					if (project.obvaza_startdate != null)
					{
						// Every date in this page is held as a string in the user's format and the
						// invariant culture. Later steps parse it back with the same, so format must
						// stay unchanged for the whole request.
						ProjectStartDate = project.obvaza_startdate.UserTime.ToString(format, CultureInfo.InvariantCulture);
					}
					else
					{
						// With no project start date, today's date stands in as the start, in the
						// same string format.
						ProjectStartDate = System.DateTime.Now.ToString(format, CultureInfo.InvariantCulture);
					}
					if (project.obvaza_daysinweek != null)
					{
						DaysInWeek = project.obvaza_daysinweek.Value;
					}
					else
					{
						DaysInWeek = 7;
					}
					if (project.obvaza_observebusinessclosuredays != null)
					{
						EnableBusinessClosure = project.obvaza_observebusinessclosuredays.Value;
					}
					else
					{
						EnableBusinessClosure = false;
					}
					if (EnableBusinessClosure)
					{
						// Closure days are fetched starting from the project start, and only when
						// the project asks for them. Otherwise Closures stays empty and only
						// weekly non-working days are shaded.
						Closures = ProjectHelper.BusinessClosure(DateTime.ParseExact(ProjectStartDate, format, CultureInfo.InvariantCulture), serviceWrapper);
					}
					if (project.obvaza_stage != null)
					{
						ProjectStage = project.obvaza_stage.Value;
					}
					else
					{
						ProjectStage = 1;
					}


					#region Fetch Tasks
					// Fetches every column of the tasks linked to this project, sorted by phase
					// name in ascending order.
					ConditionExpression condition1 = new ConditionExpression();
					condition1.AttributeName = "obvaza_taskprojectid";
					condition1.Operator = ConditionOperator.Equal;
					condition1.Values = new Object[] { ProjectId };
					FilterExpression filter1 = new FilterExpression();
					filter1.Conditions = new ConditionExpression[] { condition1 };
					filter1.FilterOperator = LogicalOperator.And;
					QueryExpression query1 = new QueryExpression();
					query1.ColumnSet = new AllColumns();
					query1.Criteria = filter1;
					query1.EntityName = EntityName.obvaza_q_projecttask.ToString();

					OrderExpression orderby = new OrderExpression();
					orderby.AttributeName = "obvaza_projectphase";
					orderby.OrderType = OrderType.Ascending;
					query1.Orders = new OrderExpression[] { orderby };
					
					BusinessEntityCollection tasksCol = serviceWrapper.crmService.RetrieveMultiple(query1);
					// With no tasks, the dependency query, the cost step and the XML are all
					// skipped, and the chart stays empty.
					if (tasksCol.BusinessEntities.Length > 0)
					{
						foreach (obvaza_q_projecttask task in tasksCol.BusinessEntities)
						{
							ProjectTask pTask = new ProjectTask();
							pTask.taskname = task.obvaza_name;
							// The task Guid as text. It serves as process id, task id and
							// connector endpoint in the XML, so these must all match.
							pTask.taskid = task.obvaza_q_projecttaskid.Value.ToString();
							if (task.obvaza_duration != null)
							{
								pTask.duration = task.obvaza_duration.Value;
							}
							else
							{
								pTask.duration = 0;
							}
							if (task.obvaza_taskstartdate != null)
							{
								pTask.startdate = task.obvaza_taskstartdate.UserTime.ToString(format, CultureInfo.InvariantCulture);
							}
							else
							{
								// A task with no dates gets the project start for both ends, which
								// gives a zero-length bar at the project start.
								pTask.startdate = ProjectStartDate;
							}

							if (task.obvaza_taskenddate != null)
							{
								pTask.enddate = task.obvaza_taskenddate.UserTime.ToString(format, CultureInfo.InvariantCulture);
							}
							else
							{
								pTask.enddate = ProjectStartDate;
							}

							// Left null when absent. TaskCostAndDuration may fill them from the
							// task's jobs.
							if (task.obvaza_actualstarttime != null)
							{
								pTask.actualstartdate = task.obvaza_actualstarttime.UserTime.ToString(format, CultureInfo.InvariantCulture);
							}
							if (task.obvaza_actualendtime != null)
							{
								pTask.actualenddate = task.obvaza_actualendtime.UserTime.ToString(format, CultureInfo.InvariantCulture);
							}
							// Any one of the three flags is enough: a deadline, a payment, or a
							// deliverable other than None. For example, a payment milestone with
							// no deadline is still a milestone.
							pTask.milestone = false;
							if (task.obvaza_deadlinemilestone != null && task.obvaza_deadlinemilestone.Value == true)
							{
								pTask.milestone = true;
							}
							if (task.obvaza_paymentmilestone != null && task.obvaza_paymentmilestone.Value == true)
							{
								pTask.milestone = true;
							}
							if (task.obvaza_deliverables != null && task.obvaza_deliverables.Value != (int)deliverablemilestone.None)
							{
								pTask.milestone = true;
							}
							// Stays null for tasks with no phase. CreateXML2 writes the Phase
							// column only if at least one task has a phase.
							if (task.obvaza_projectphase != null)
							{
								pTask.phase = task.obvaza_projectphase.name;
							}
							// The struct is copied here, so later changes to the task in
							// ProjectTaskList do not reach this list.
							if (pTask.milestone)
							{
								MilestoneList.Add(pTask);
							}
							ProjectTaskList.Add(pTask);
						}
					#endregion

						#region Fetch Dependencies
						// Fetches every dependency of the project, sorted by days from the project
						// start in ascending order.
						ConditionExpression condition = new ConditionExpression();
						condition.AttributeName = "obvaza_projectid";
						condition.Operator = ConditionOperator.Equal;
						condition.Values = new Object[] { ProjectId };

						FilterExpression filter = new FilterExpression();
						filter.Conditions = new ConditionExpression[] { condition };
						filter.FilterOperator = LogicalOperator.And;
						QueryExpression query = new QueryExpression();
						query.ColumnSet = new AllColumns();
						query.Criteria = filter;
						query.EntityName = EntityName.obvaza_q_projecttaskdependency.ToString();
						var order = new OrderExpression();
					    order.AttributeName = "obvaza_daysfromzero";
					    order.OrderType = OrderType.Ascending;
					    query.Orders = new[] {order};						
						
						BusinessEntityCollection dependenciesCol = serviceWrapper.crmService.RetrieveMultiple(query);
						foreach (obvaza_q_projecttaskdependency dependency in dependenciesCol.BusinessEntities)
						{
							DependentTask dTask = new DependentTask();

							// Empty strings replace missing lookups, so later code can compare
							// with "" without null checks. Connectors skip records whose dependent
							// id is empty.
							if (dependency.obvaza_projecttaskid != null)
							{
								dTask.taskid = dependency.obvaza_projecttaskid.Value.ToString();
								dTask.taskname = dependency.obvaza_projecttaskid.name;
							}
							else
							{
								dTask.taskid = "";
								dTask.taskname = "";
							}
							if (dependency.obvaza_dependenttaskid != null)
							{
								dTask.dependentid = dependency.obvaza_dependenttaskid.Value.ToString();
								dTask.dependenttaskname = dependency.obvaza_dependenttaskid.name;
							}
							else
							{
								dTask.dependentid = "";
								dTask.dependenttaskname = "";
							}
							dTask.projectdependencytaskid = dependency.obvaza_q_projecttaskdependencyid.Value.ToString();
							if (dependency.obvaza_taskdate != null)
							{
								dTask.startdate = dependency.obvaza_taskdate.UserTime.ToString(format);
							}
							// Missing numbers default to 0. A type of 0 falls to the last branch
							// of the connector mapping unless it equals one of the named types.
							if (dependency.obvaza_daysfromzero != null)
							{
								dTask.daysfromstart = dependency.obvaza_daysfromzero.Value;
							}
							else
							{
								dTask.daysfromstart = 0;
							}
							if (dependency.obvaza_lag != null)
							{
								dTask.lag = dependency.obvaza_lag.Value;
							}
							else
							{
								dTask.lag = 0;
							}
							if (dependency.obvaza_dependencytype != null)
							{
								dTask.type = dependency.obvaza_dependencytype.Value;
							}
							else
							{
								dTask.type = 0;
							}
							TaskDependencyList.Add(dTask);
						}
						#endregion

						#region Find Cost of each task and total duration of task
						// Has to run before CreateXML2, which reads the cost, hours, jobs flag and
						// actual dates it fills in.
						TaskCostAndDuration();
						#endregion

						#region Create XML

						CreateXML2();
						#endregion
					}
				}
			}
			catch (System.Web.Services.Protocols.SoapException ex)
			{
				JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
			}
			catch (System.Exception ex)
			{
				JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
			}
		}
		/// <summary>
		/// Widens the project range to cover every task's planned and actual dates, then snaps the
		/// start back to Sunday. It writes a title row, one row of weeks and one row of days, the
		/// task names, optional data columns, the bars, the shaded days, the milestones and the
		/// connectors. Finally it stores the XML and its size in the hidden fields. Page_Load calls
		/// it only when at least one task exists.
		/// </summary>
		private void CreateXML2()
		{
			try
            {
                // Maps the first letter of the user's format to the chart's dateFormat value. For
                // example, "dd/MM/yyyy" gives "Dd/mm/yyyy", "MM/dd/yyyy" gives "Mm/dd/yyyy", and
                // anything else is treated as year first.
                string formatting;
				string code = format;
				if (code.StartsWith("m") || code.StartsWith("M"))
				{
					formatting = "Mm/dd/yyyy";
				}
				else if (code.StartsWith("d") || code.StartsWith("D"))
				{
					formatting = "Dd/mm/yyyy";
				}
				else
				{
					formatting = "Yyyy/mm/dd";
				}
				StringBuilder xmlStr = new StringBuilder();
				// Opens the chart element with fixed styling. Every attribute is single-quoted,
				// which is why text values go through EncodeAttribute.
				xmlStr.Append(@"<chart dateFormat='" + formatting + "' hoverCapBorderColor='2222ff' hoverCapBgColor='e1f5ff'  ganttWidthPercent='70' ganttLineAlpha='80' canvasBorderColor='024455' canvasBorderThickness='0' gridBorderColor='4567aa' gridBorderAlpha='20' >");
				// Both branches widen the range the same way, using the task dates alone.
				if (TaskDependencyList.Count > 0)
				{
					DependentTask mTask = (DependentTask)TaskDependencyList[0];
					DependentTask lTask = (DependentTask)TaskDependencyList[TaskDependencyList.Count - 1];
					DateTime MaxEndDateP = new DateTime();
					DateTime MinStartDateP = new DateTime();

					#region Inflation
					// For each task, the end candidate is the later of the planned and actual end,
					// and the start candidate is the earlier of the planned and actual start. For
					// example, a task planned for the 3rd to the 10th that actually ended on the
					// 12th pushes the maximum end to the 12th if nothing ends later.
					for (int q = 0; q < ProjectTaskList.Count; q++)
					{
						ProjectTask currTask = (ProjectTask)ProjectTaskList[q];
						DateTime endDate = DateTime.ParseExact(currTask.enddate, format, CultureInfo.InvariantCulture);
						DateTime actualEndDate = DateTime.ParseExact(currTask.enddate, format, CultureInfo.InvariantCulture);
                        DateTime startDate = DateTime.ParseExact(currTask.startdate, format, CultureInfo.InvariantCulture);
                        DateTime actualStartDate = DateTime.ParseExact(currTask.startdate, format, CultureInfo.InvariantCulture);
						// The first task seeds the running minimum and maximum from its planned
						// dates, so DateTime's default value never takes part in the comparison.
						if (q == 0)
						{
							MaxEndDateP = endDate;
							MinStartDateP = actualStartDate;
						}

						if (currTask.actualenddate != null)
						{
                            DateTime date = DateTime.ParseExact(currTask.actualenddate, format, CultureInfo.InvariantCulture);
							if (date.CompareTo(actualEndDate) > 0)
							{
								endDate = DateTime.ParseExact(currTask.actualenddate, format, CultureInfo.InvariantCulture);
							}
						}

						if (endDate.CompareTo(MaxEndDateP) > 0)
						{
							MaxEndDateP = endDate;
						}

						if (currTask.actualstartdate != null)
						{
                            DateTime date = DateTime.ParseExact(currTask.actualstartdate, format, CultureInfo.InvariantCulture);
							if (date.CompareTo(startDate) < 0)
							{
								actualStartDate = DateTime.ParseExact(currTask.actualstartdate, format, CultureInfo.InvariantCulture);
							}
						}

						if (actualStartDate.CompareTo(MinStartDateP) < 0)
						{
							MinStartDateP = actualStartDate;
						}
					}
					// The project start can only move earlier, never later. The project end is
					// always replaced by the latest task end found.
					DateTime MinStartDate = DateTime.ParseExact(ProjectStartDate, format, CultureInfo.InvariantCulture);

					if (MinStartDateP.CompareTo(MinStartDate) < 0)
					{
						ProjectStartDate = MinStartDateP.ToString(format, CultureInfo.InvariantCulture);
					}
					ProjectEndDate = MaxEndDateP.ToString(format, CultureInfo.InvariantCulture);
					#endregion
				}
				else
				{
					#region Inflation

                    DateTime MaxEndDateP = new DateTime();
                    DateTime MinStartDateP = new DateTime();
					for (int q = 0; q < ProjectTaskList.Count; q++)
					{
						ProjectTask currTask = (ProjectTask)ProjectTaskList[q];
						DateTime endDate = DateTime.ParseExact(currTask.enddate, format, CultureInfo.InvariantCulture);
						DateTime actualEndDate = DateTime.ParseExact(currTask.enddate, format, CultureInfo.InvariantCulture);
                        DateTime startDate = DateTime.ParseExact(currTask.startdate, format, CultureInfo.InvariantCulture);
                        DateTime actualStartDate = DateTime.ParseExact(currTask.startdate, format, CultureInfo.InvariantCulture);
						if (q == 0)
						{
							MaxEndDateP = endDate;
							MinStartDateP = actualStartDate;
						}

						if (currTask.actualenddate != null)
						{
                            DateTime date = DateTime.ParseExact(currTask.actualenddate, format, CultureInfo.InvariantCulture);
							if (date.CompareTo(actualEndDate) > 0)
							{
								endDate = DateTime.ParseExact(currTask.actualenddate, format, CultureInfo.InvariantCulture);
							}
						}

						if (endDate.CompareTo(MaxEndDateP) > 0)
						{
							MaxEndDateP = endDate;
						}

						if (currTask.actualstartdate != null)
						{
                            DateTime date = DateTime.ParseExact(currTask.actualstartdate, format, CultureInfo.InvariantCulture);
							if (date.CompareTo(startDate) < 0)
							{
								actualStartDate = DateTime.ParseExact(currTask.actualstartdate, format, CultureInfo.InvariantCulture);
							}
						}

						if (actualStartDate.CompareTo(MinStartDateP) < 0)
						{
							MinStartDateP = actualStartDate;
						}
					}
					DateTime MinStartDate = DateTime.ParseExact(ProjectStartDate, format, CultureInfo.InvariantCulture);

					if (MinStartDateP.CompareTo(MinStartDate) < 0)
					{
						ProjectStartDate = MinStartDateP.ToString(format, CultureInfo.InvariantCulture);
					}
					ProjectEndDate = MaxEndDateP.ToString(format, CultureInfo.InvariantCulture);
					#endregion
				}
				// Moves the start back to the Sunday of its week. For example, a Wednesday goes
				// back 3 days, so every week row begins on a Sunday.
				DateTime sdate = DateTime.ParseExact(ProjectStartDate, format, CultureInfo.InvariantCulture);
				#region find sunday of this week
				if (sdate.DayOfWeek != DayOfWeek.Sunday)
				{
					if (sdate.DayOfWeek == DayOfWeek.Monday)
					{
						sdate = sdate.AddDays(-1);
					}
					else if (sdate.DayOfWeek == DayOfWeek.Tuesday)
					{
						sdate = sdate.AddDays(-2);
					}
					else if (sdate.DayOfWeek == DayOfWeek.Wednesday)
					{
						sdate = sdate.AddDays(-3);
					}
					else if (sdate.DayOfWeek == DayOfWeek.Thursday)
					{
						sdate = sdate.AddDays(-4);
					}
					else if (sdate.DayOfWeek == DayOfWeek.Friday)
					{
						sdate = sdate.AddDays(-5);
					}
					else if (sdate.DayOfWeek == DayOfWeek.Saturday)
					{
						sdate = sdate.AddDays(-6);
					}
					
				}
				#endregion
				DateTime eDate = DateTime.ParseExact(ProjectEndDate, format, CultureInfo.InvariantCulture);
				// Rounds the span up to whole weeks and adds one more week. For example, Sunday
				// the 1st to the 17th gives 16 days, which becomes 3 weeks and then 28 days, so
				// the range ends on the 28th.
				TimeSpan ts = eDate.Subtract(sdate);
				int dayCount = 0;
				int weeks = 0;
				float daydiff = 0;
				int days = 0;
				weeks = ts.Days / 7;
				daydiff = ts.Days % 7;
				if (daydiff != 0)
				{
					weeks++;
				}
				days = (weeks * 7) + 7;
				eDate = sdate.AddDays(days);
				// The title row spans the whole padded range. Its end is one day before eDate, so
				// it covers exactly `days` days.
				xmlStr.Append("<categories  bgColor='009999' >");
				xmlStr.Append("<category start='" + sdate.ToString(format, CultureInfo.InvariantCulture) + "' end='" + eDate.AddDays(-1).ToString(format, CultureInfo.InvariantCulture) + "' align='center' name='" + EncodeAttribute(projectname) + "'  fontColor='ffffff' isBold='1' fontSize='14' />");
				//End of first category
				xmlStr.Append("</categories>");
				xmlStr.Append("<categories  bgColor='4567aa' fontColor='ff0000'>");

				// Writes one week row per 7 days while the count stays below ts.Days + 7. In the
				// 16-day example that gives 4 weeks, which matches the 28 days. The resulting
				// weekCount sets the chart width.
				DateTime iDate = sdate;
				int weekCount = 0;
				while (ts.Days + 7 > dayCount)
				{
					DateTime end = iDate.AddDays(6);
					xmlStr.Append("<category start='" + iDate.ToString(format, CultureInfo.InvariantCulture) + "' end='" + end.ToString(format, CultureInfo.InvariantCulture) + "' name='" + iDate.ToString(format, CultureInfo.InvariantCulture) + "' alpha='' font='Verdana' fontColor='ffffff' isBold='1' fontSize='10' align='left'/>");
					iDate = end.AddDays(1);
					dayCount = dayCount + 7;
					weekCount++;
				}
				xmlStr.Append("</categories>");
				// One row entry per day of the padded range, labelled with a single letter.
				// Tuesday and Thursday are both "T", and Saturday and Sunday are both "S".
				xmlStr.Append("<categories  bgColor='ffffff' fontColor='1288dd' fontSize='10' >");
                var nonWorkingDays = new ArrayList();
				for (int q = 0; q < days; q++)
				{
					string tmpDate = sdate.AddDays(q).ToString(format, CultureInfo.InvariantCulture);
					DateTime date = sdate.AddDays(q);
					string dayText = "";
					if (date.DayOfWeek == DayOfWeek.Sunday)
					{
						dayText = "S";
					}
					else if (date.DayOfWeek == DayOfWeek.Monday)
					{
						dayText = "M";
					}
					else if (date.DayOfWeek == DayOfWeek.Tuesday)
					{
						dayText = "T";
					}
					else if (date.DayOfWeek == DayOfWeek.Wednesday)
					{
						dayText = "W";
					}
					else if (date.DayOfWeek == DayOfWeek.Thursday)
					{
						dayText = "T";
					}
					else if (date.DayOfWeek == DayOfWeek.Friday)
					{
						dayText = "F";
					}
					else if (date.DayOfWeek == DayOfWeek.Saturday)
					{
						dayText = "S";
					}
					// DaysInWeek N makes the first N days from Monday working days. The rest are
					// collected in nonWorkingDays and shaded. For example, 4 shades Friday to Sunday.
					if (DaysInWeek == 1)
					{
						if (date.DayOfWeek == DayOfWeek.Tuesday || date.DayOfWeek == DayOfWeek.Wednesday || date.DayOfWeek == DayOfWeek.Thursday
							|| date.DayOfWeek == DayOfWeek.Friday || date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
						{
							nonWorkingDays.Add(date);
						}
					}
					else if (DaysInWeek == 2)
					{
						if (date.DayOfWeek == DayOfWeek.Wednesday || date.DayOfWeek == DayOfWeek.Thursday
							|| date.DayOfWeek == DayOfWeek.Friday || date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
						{
							nonWorkingDays.Add(date);
						}
					}
					else if (DaysInWeek == 3)
					{
						if (date.DayOfWeek == DayOfWeek.Thursday || date.DayOfWeek == DayOfWeek.Friday || date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
						{
							nonWorkingDays.Add(date);
						}
					}
					else if (DaysInWeek == 4)
					{
						if (date.DayOfWeek == DayOfWeek.Friday || date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
						{
							nonWorkingDays.Add(date);
						}
					}
					else if (DaysInWeek == 5)
					{
						if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
						{
							nonWorkingDays.Add(date);
						}
					}
					else if (DaysInWeek == 6)
					{
						if (date.DayOfWeek == DayOfWeek.Sunday)
						{
							nonWorkingDays.Add(date);
						}
					}
					else if (DaysInWeek == 7)
					{
					}
					else
					{
						if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
						{
							nonWorkingDays.Add(date);
						}
					}
					xmlStr.Append("<category start='" + tmpDate + "' end='" + tmpDate + "' align='center' name='" + dayText + "'  isBold='1' />");
				}
				xmlStr.Append("</categories>");
				// Grows with the number of weeks. For example, 4 weeks give 600 + 400 = 1000.
				width = 600 + (weekCount * 100);
				// One process per task, in list order. Bars and milestones find their row through
				// the same task Guid.
				xmlStr.Append("<processes headerText='Tasks'  fontSize='10' isBold='1' isAnimated='1' headerVAlign='right' headerbgColor='4567aa' headerFontColor='ffffff' headerFontSize='14' width='80%' align='left'>");
				for (int q = 0; q < ProjectTaskList.Count; q++)
				{
					ProjectTask currTask = (ProjectTask)ProjectTaskList[q];
					xmlStr.Append("<process Name='" + EncodeAttribute(currTask.taskname) + "' id='" + currTask.taskid + "' />");
				}
				xmlStr.Append("</processes>");
				xmlStr.Append("<dataTable showProcessName='1' nameAlign='left' fontColor='000000' fontSize='10' isBold='1' headerBgColor='00ffff' headerFontColor='4567aa' headerFontSize='11' headerVAlign='right'>");
				// Finds whether any task has a phase. Tasks without one get a blank label so the
				// column rows stay aligned with the processes.
				bool havePhases = false;
				for (int q = 0; q < ProjectTaskList.Count; q++)
				{
					ProjectTask currTask = (ProjectTask)ProjectTaskList[q];
					if (currTask.phase != null)
					{
						havePhases = true;
						break;
					}
				}
				if (havePhases)
				{
					xmlStr.Append("<dataColumn headerbgColor='4567aa' headerfontcolor='ffffff' valign='center' align='left' fontColor='000000' bgColor='4567aa' bgAlpha='25' headerText='Phase' >");
					for (int q = 0; q < ProjectTaskList.Count; q++)
					{
						ProjectTask currTask = (ProjectTask)ProjectTaskList[q];
						if (currTask.phase != null)
						{
							xmlStr.Append("<text label='" + EncodeAttribute(currTask.phase) + "' /> ");
						}
						else
						{
							xmlStr.Append("<text label=' ' /> ");
						}
					}
					xmlStr.Append("</dataColumn>");
				}
				// In Stage_2 only, Hours and Cost columns are added. Tasks without jobs have null
				// hours, which concatenation turns into an empty label.
				if (ProjectStage == (int)projectstatus.Stage_2)
				{
					xmlStr.Append("<dataColumn headerbgColor='4567aa' headerfontcolor='ffffff' valign='center' align='left' fontColor='000000' bgColor='4567aa' bgAlpha='25' headerText='Hours' >");
					for (int q = 0; q < ProjectTaskList.Count; q++)
					{
						ProjectTask currTask = (ProjectTask)ProjectTaskList[q];
						xmlStr.Append("<text label='" + currTask.hours + "' /> ");
					}
					xmlStr.Append("</dataColumn>");
					xmlStr.Append("<dataColumn headerbgColor='4567aa' headerfontcolor='ffffff' valign='center' align='right' fontColor='000000' bgColor='4567aa' bgAlpha='25' headerText='Cost' >");
					for (int q = 0; q < ProjectTaskList.Count; q++)
					{
						ProjectTask currTask = (ProjectTask)ProjectTaskList[q];
						if (currTask.cost != null)
						{
							xmlStr.Append("<text label='" + EncodeAttribute(currTask.cost) + "' /> ");
						}
						else
						{
							// Tasks with no cost get the currency symbol followed by 0.00.
							xmlStr.Append("<text label='" + EncodeAttribute(Currency) + "0.00' /> ");
						}
					}
					xmlStr.Append("</dataColumn>");
				}
				xmlStr.Append("</dataTable>");
				// Grows with the task count. For example, 5 tasks give 110 + 200 = 310.
				height = 110 + (ProjectTaskList.Count * 40);
				xmlStr.Append("<tasks width='40'>");
				for (int q = 0; q < ProjectTaskList.Count; q++)
				{
					ProjectTask currTask = (ProjectTask)ProjectTaskList[q];
					// Every task gets a planned bar in blue. The actual bar below it sits lower
					// because of its larger top padding.
					xmlStr.Append("<task name='Planned " + EncodeAttribute(currTask.taskname) + "' processId='" + currTask.taskid + "' start='" + currTask.startdate + "' end='" + currTask.enddate + "' id='" + currTask.taskid + "' color='4567aa' height='10' topPadding='10' animation='1'/>");
					// The grey actual bar is drawn only in Stage_2 and only for tasks that have
					// jobs and both actual dates.
					if (ProjectStage == (int)projectstatus.Stage_2 && currTask.jobs && currTask.actualstartdate != null && currTask.actualenddate != null)
					{
						xmlStr.Append("<task name='Actual " + EncodeAttribute(currTask.taskname) + "' processId='" + currTask.taskid + "' start='" + currTask.actualstartdate + "' end='" + currTask.actualenddate + "' id='" + currTask.taskid + "' color='cccccc' alpha='100' topPadding='25' height='10' animation='1' />");
					}
				}

				xmlStr.Append("</tasks>");
				// Each non-working day becomes a grey shaded zone. A closure day becomes a green
				// zone only if its date is not already shaded as a non-working day, comparing the
				// date part only. addClosure is reset after each closure.
				if (nonWorkingDays.Count >0 ||  Closures.Count > 0)
				{
					xmlStr.Append("<trendlines>");
					for (int x = 0; x < nonWorkingDays.Count; x++)
					{
                        var curdate = (DateTime)nonWorkingDays[x];
						xmlStr.Append("<line start='" + curdate.ToString(format, CultureInfo.InvariantCulture) + "' displayValue=' '  color='666666' isTrendZone='1' alpha='20' /> ");
					}
					bool addClosure = true;
					for (int x = 0; x < Closures.Count; x++)
					{
						var curClosure = (OBVAZA.Project.ClosureDays)Closures[x];
                        DateTime closeDate = curClosure.closeDate;
						for (int y = 0; y < nonWorkingDays.Count; y++)
						{
                            var curdate = (DateTime)nonWorkingDays[y];
							if (curdate.Date.CompareTo(closeDate.Date) == 0)
							{
								addClosure = false;
								break;
							}
						}
						if (addClosure)
						{
							xmlStr.Append("<line start='" + closeDate.ToString(format, CultureInfo.InvariantCulture) + "' displayValue=' '  color='339933' isTrendZone='1' alpha='20' /> ");
						}
						addClosure = true;
					}
					xmlStr.Append("</trendlines>");
				}
				// MilestoneList only decides whether the block appears. The markers come from
				// ProjectTaskList, one triangle per milestone task placed at the task's planned
				// start date.
				if (MilestoneList.Count > 0)
				{
					xmlStr.Append("<milestones>");
					for (int y = 0; y < ProjectTaskList.Count; y++)
					{
						ProjectTask currTask = (ProjectTask)ProjectTaskList[y];
						if (currTask.milestone)
						{
							xmlStr.Append("<milestone date='" + currTask.startdate + "' taskId='" + currTask.taskid + "' radius='10' color='FFD700 ' shape='Polygon' numSides='3'  borderThickness='1'/>");
						}
					}
					xmlStr.Append("</milestones>");
				}

                // The connectors element is always written, even when empty. Records with an empty
                // dependent id are skipped. FStart and any unlisted type write 1 and 0 as the
                // connect-start values, SStart writes 1 and 1, and FFinish writes 0 and 0.
                xmlStr.Append("<connectors>");
				for (int x = 0; x < TaskDependencyList.Count; x++)
				{
					DependentTask depTask = (DependentTask)TaskDependencyList[x];
					if (depTask.dependentid != "")
					{
						if (depTask.type == (int)dependencytype.FStart)
						{
							xmlStr.Append("<connector fromTaskId='" + depTask.taskid + "' toTaskId='" + depTask.dependentid + "' color='4567aa' thickness='2'  fromTaskConnectStart='1' toTaskConnectStart='0'/>");
						}
						else if (depTask.type == (int)dependencytype.SStart)
						{
							xmlStr.Append("<connector fromTaskId='" + depTask.taskid + "' toTaskId='" + depTask.dependentid + "' color='4567aa' thickness='2'  fromTaskConnectStart='1' toTaskConnectStart='1'/>");
						}
						else if (depTask.type == (int)dependencytype.FFinish)
						{
							xmlStr.Append("<connector fromTaskId='" + depTask.taskid + "' toTaskId='" + depTask.dependentid + "' color='4567aa' thickness='2'  fromTaskConnectStart='0' toTaskConnectStart='0'/>");
						}
						else
						{
							xmlStr.Append("<connector fromTaskId='" + depTask.taskid + "' toTaskId='" + depTask.dependentid + "' color='4567aa' thickness='2'  fromTaskConnectStart='1' toTaskConnectStart='0'/>");
						}
					}
				}
				xmlStr.Append("</connectors>");				
				xmlStr.Append("</chart>");	
				
				// The hidden fields are set only when the whole build succeeds. A failure earlier
				// in the try leaves them unset and only logs the error.
				this.xmldata=xmlStr.ToString();	
				txtXml.Value = xmldata;		
				txtWidth.Value = width.ToString();
				txtHeight.Value = height.ToString();
				
			}
			catch (System.Web.Services.Protocols.SoapException ex)
			{
				JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
			}
			catch (System.Exception ex)
			{
				JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Returns "" for null. Otherwise it replaces &lt;, &gt;, &amp;, double quote and
		/// apostrophe with XML entities, so text cannot close a single-quoted attribute. For
		/// example, "Phase A &amp; B" becomes "Phase A &amp;amp; B".
		/// </summary>
		private static string EncodeAttribute(string value)
		{
			return value == null ? "" : System.Security.SecurityElement.Escape(value);
		}

		/// <summary>
		/// For each task, it queries the task's jobs and then the expenses of each job, one call
		/// per job. It sums the expense costs and stores them as the task's cost text, prefixed
		/// with Currency.
		/// </summary>
		private void TaskCostOld()
		{
			try
			{
				for (int x = 0; x < ProjectTaskList.Count; x++)
				{
					ProjectTask myTask = (ProjectTask)ProjectTaskList[x];
					ConditionExpression condition = new ConditionExpression();
					condition.AttributeName = "obvaza_projecttaskid";
					condition.Operator = ConditionOperator.Equal;
					condition.Values = new Object[] { new System.Guid(myTask.taskid) };
					FilterExpression filter = new FilterExpression();
					filter.Conditions = new ConditionExpression[] { condition };
					filter.FilterOperator = LogicalOperator.And;
					QueryExpression query = new QueryExpression();
					query.ColumnSet = new AllColumns();
					query.Criteria = filter;
					query.EntityName = EntityName.obvaza_q_projectjob.ToString();
					BusinessEntityCollection jobCollection = serviceWrapper.crmService.RetrieveMultiple(query);
					var cost = new decimal(0);
					foreach (obvaza_q_projectjob job in jobCollection.BusinessEntities)
					{
						ConditionExpression condition1 = new ConditionExpression();
						condition1.AttributeName = "obvaza_projectjobid";
						condition1.Operator = ConditionOperator.Equal;
						condition1.Values = new Object[] { job.obvaza_q_projectjobid.Value };
						FilterExpression filter1 = new FilterExpression();
						filter1.Conditions = new ConditionExpression[] { condition1 };
						filter1.FilterOperator = LogicalOperator.And;
						QueryExpression query1 = new QueryExpression();
						query1.ColumnSet = new AllColumns();
						query1.Criteria = filter1;
						query1.EntityName = EntityName.obvaza_q_projectexpense.ToString();
						BusinessEntityCollection expenseCollection = serviceWrapper.crmService.RetrieveMultiple(query1);
						foreach (obvaza_q_projectexpense expense in expenseCollection.BusinessEntities)
						{
							if (expense.obvaza_expensecost != null)
							{
								cost = cost + expense.obvaza_expensecost.Value;
							}
						}
					}
					// Written with two decimals in the current culture. For example, 1234.5
					// becomes Currency followed by "1234.50".
					myTask.cost = Currency + cost.ToString("0.00");					

					// The struct was copied out of the list, so the change counts only once it is
					// stored back.
					ProjectTaskList[x] = myTask;
				}
			}
			catch (System.Web.Services.Protocols.SoapException ex)
			{
				JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
			}
			catch (System.Exception ex)
			{
				JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
			}
		}
		/// <summary>
		/// For each task, it queries the task's jobs. If there are any, it sums the task's billing
		/// totals into cost, takes the earliest job start and the latest job end as the actual
		/// dates, and adds up the reported time into hours. Tasks with no jobs only get jobs set to
		/// false. An exception stops the loop, leaving later tasks unchanged, and CreateXML2 still
		/// runs.
		/// </summary>
		private void TaskCostAndDuration()
		{
			try
			{
				for (int x = 0; x < ProjectTaskList.Count; x++)
				{
					ProjectTask myTask = (ProjectTask)ProjectTaskList[x];
					ConditionExpression condition = new ConditionExpression();
					condition.AttributeName = "obvaza_projecttaskid";
					condition.Operator = ConditionOperator.Equal;
					condition.Values = new Object[] { new System.Guid(myTask.taskid) };
					FilterExpression filter = new FilterExpression();
					filter.Conditions = new ConditionExpression[] { condition };
					filter.FilterOperator = LogicalOperator.And;
					QueryExpression query = new QueryExpression();
					query.ColumnSet = new AllColumns();
					query.Criteria = filter;
					query.EntityName = EntityName.obvaza_q_projectjob.ToString();
					BusinessEntityCollection jobCollection = serviceWrapper.crmService.RetrieveMultiple(query);
					// When no job has a start or an end time, the task keeps its own actual date.
					DateTime actualClosingStartDate = new DateTime();
					DateTime actualClosingEndDate = new DateTime();
					// Stay true until the first job with that time seeds the running minimum or
					// maximum. While true, the task's own actual date is kept.
					bool start = true, end = true;
					int closetime = 0;					
					if (jobCollection.BusinessEntities.Length > 0)
					{

						// Billing is filtered by the task and not by job, and it is fetched only
						// for tasks that have at least one job.
						ConditionExpression condition1 = new ConditionExpression();
						condition1.AttributeName = "obvaza_projecttaskid";
						condition1.Operator = ConditionOperator.Equal;
						condition1.Values = new Object[] { new System.Guid(myTask.taskid) };
						FilterExpression filter1 = new FilterExpression();
						filter1.Conditions = new ConditionExpression[] { condition1 };
						filter1.FilterOperator = LogicalOperator.And;
						QueryExpression query1 = new QueryExpression();
						query1.ColumnSet = new AllColumns();
						query1.Criteria = filter1;
						query1.EntityName = EntityName.obvaza_q_projectbilling.ToString();
						BusinessEntityCollection billingCollection = serviceWrapper.crmService.RetrieveMultiple(query1);
						var billingCost = new decimal(0);
						foreach (obvaza_q_projectbilling billing in billingCollection.BusinessEntities)
						{
							if (billing.obvaza_totalamount != null)
							{
								billingCost = billingCost + billing.obvaza_totalamount.Value;
							}
						}

						foreach (obvaza_q_projectjob job in jobCollection.BusinessEntities)
						{
							#region Calculate Min Start
							if (job.obvaza_starttime != null)
							{
								if (start == true)
								{
									actualClosingStartDate = job.obvaza_starttime.UserTime;
									start = false;
								}

								// Keeps the earliest job start. Jobs without a start time are
								// ignored.
								if (actualClosingStartDate.CompareTo(job.obvaza_starttime.UserTime) > 0)
								{
									actualClosingStartDate = job.obvaza_starttime.UserTime;
								}
							}
							#endregion

							#region Calculate Max End Date
							if (job.obvaza_endtime != null)
							{
								if (end == true)
								{
									actualClosingEndDate = job.obvaza_endtime.UserTime;
									end = false;
								}

								// Keeps the latest job end. Jobs without an end time are ignored.
								if (actualClosingEndDate.CompareTo(job.obvaza_endtime.UserTime) < 0)
								{
									actualClosingEndDate = job.obvaza_endtime.UserTime;
								}
							}
							#endregion

							#region Calculate Duration
							if (job.obvaza_reportedtime != null)
							{
								closetime = closetime + job.obvaza_reportedtime.Value;
							}
							#endregion
						}
						myTask.cost = Currency + billingCost.ToString("0.00");
						myTask.actualstartdate = start ? myTask.actualstartdate : actualClosingStartDate.ToString(format, CultureInfo.InvariantCulture);
						myTask.actualenddate = end ? myTask.actualenddate : actualClosingEndDate.ToString(format, CultureInfo.InvariantCulture);
						myTask.acutualduration = closetime;
						// The reported total is divided by 60 and rounded to two places. For
						// example, 100 gives 1.67 and 90 gives 1.5.
						double hours = (closetime / 60.0);
						myTask.hours = Math.Round((decimal)hours, 2).ToString();
						myTask.jobs = true;
					}
					else
					{
						myTask.jobs = false;
					}	
									

					// Stores the modified copy back, so CreateXML2 sees the new cost, hours, dates
					// and jobs flag.
					ProjectTaskList[x] = myTask;
				}
			}
			catch (System.Web.Services.Protocols.SoapException ex)
			{
				// Logs the class and method name, the SOAP detail text and the full exception.
				// Tasks before the failure keep their changes.
				JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
			}
			catch (System.Exception ex)
			{
				JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
			}
		}
		#endregion

		
	}
}
