/*
 * Exercises the configuration tool's main form in-process. Each test builds frmMain and shows it
 * so its Load runs, then calls private click handlers and reads private controls through
 * reflection. The effects are checked on the CRM server fixture: site map and ISV config through
 * ExportXml, entity metadata through the metadata service, and plug-in registrations through
 * queries. The backup files the form writes under a relative Backups folder are checked as well.
 * The constructor points the process's current directory at a fresh temp folder, and Dispose puts
 * it back, so the tests rely on xUnit running this collection one test at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper.MetadataSdk;
using OBVAZA.QProject.Configuration;
using QProject.Tests.Support;
using Xunit;

namespace QProject.Tests
{
    /// <summary>The configuration tool (002): frmMain built as Program builds it, shown (its Load) and its handlers
    /// called against the CRM stand-in, in a scratch working folder (Backups\, configlog.txt).</summary>
    [Collection(CrmServerCollection.Name)]
    public class ConfigToolTests : IDisposable
    {
        /// <summary>
        /// Provides both the CRM service and the metadata service for the checks.
        /// </summary>
        private readonly CrmWrapper crm = new CrmWrapper(CrmServerFixture.OrganizationName);
        /// <summary>
        /// Captured when the instance is built, before the constructor changes the directory, so
        /// Dispose can restore it.
        /// </summary>
        private readonly string home = Environment.CurrentDirectory;
        /// <summary>
        /// A new folder name for each test instance, so backup counts never carry over between
        /// tests.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "configtool" + Guid.NewGuid().ToString("N"));
        private readonly List<Form> forms = new List<Form>();
        /// <summary>
        /// The fixture's root, the base that IsPageFile resolves page names against.
        /// </summary>
        private readonly string root;

        public ConfigToolTests(CrmServerFixture server)
        {
            root = server.Root;
            // Backups is created before the switch, because the form writes its backup files there
            // by relative path, as Backups() checks.
            Directory.CreateDirectory(Path.Combine(dir, "Backups"));
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            // Forms are disposed first, then the directory is restored, and only then is the
            // scratch folder deleted with everything in it.
            forms.ForEach(f => f.Dispose());
            Environment.CurrentDirectory = home;
            Directory.Delete(dir, true);
        }

        private frmMain Open(string arg = "")
        {
            // "install" or "remove" sets the matching auto flag, and any other value leaves both
            // false. Show raises Load, which fills the organization list.
            frmMain form = new frmMain { isAutoInstall = arg == "install", isAutoUninstall = arg == "remove" };
            forms.Add(form);
            form.Show();
            return form;
        }

        private static void Click(frmMain form, string handler)
        {
            // Looks up a private instance method and calls it with the form as sender. A wrong
            // name returns null, so Invoke throws; an exception thrown inside the handler comes
            // back wrapped in TargetInvocationException.
            typeof(frmMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        private static T Get<T>(frmMain form, string field)
        {
            // Reads a private field by name and casts it. A wrong name fails the same way as in
            // Click.
            return (T)typeof(frmMain).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private string[] Backups()
        {
            // File names only, without their folder, so they can be compared with literal names.
            return Directory.GetFiles(Path.Combine(dir, "Backups")).Select(Path.GetFileName).ToArray();
        }

        /// <summary>The site map or ISV config the stand-in holds (ExportXml).</summary>
        private XmlDocument Export(string node)
        {
            XmlDocument doc = new XmlDocument();
            // The request names a single node ("sitemap" or "isvconfig"), and the exported XML is
            // loaded as a document.
            doc.LoadXml(((ExportXmlResponse)crm.crmService.Execute(new ExportXmlRequest { ParameterXml = "<importexportxml><entities/><nodes><node>" + node + "</node></nodes></importexportxml>" })).ExportXml);
            return doc;
        }

        /// <summary>Whether an installed URL under ISV/OBVAZA/BRIVELIX/Project/ names a file in the pages' folder.</summary>
        private bool IsPageFile(string url)
        {
            // Takes the text after the last "Project/" (8 characters) and drops any query string.
            // For example, "../../ISV/…/Project/qprojectsettings.aspx" gives
            // "qprojectsettings.aspx", and "CreateInvoice.aspx?a=1" gives "CreateInvoice.aspx".
            return File.Exists(Path.Combine(root, "001_OBVAZAProject", "src", url.Substring(url.LastIndexOf("Project/") + 8).Split('?')[0]));
        }

        private static int Count(XmlDocument doc, string xpath)
        {
            return doc.SelectNodes(xpath).Count;
        }

        private EntityMetadata Entity(string name)
        {
            // Relationships are included so their associated menu behaviors can be read.
            return ((RetrieveEntityResponse)crm.metaService.Execute(new RetrieveEntityRequest { LogicalName = name, EntityItems = EntityItems.IncludeRelationships })).EntityMetadata;
        }

        private AssociatedMenuBehavior TaskMenu()
        {
            // First throws if the task relationship is missing, which fails the test.
            return Entity("obvaza_q_project").OneToManyRelationships.First(r => r.SchemaName == "obvaza_q_project_obvaza_q_projecttask").AssociatedMenuBehavior.Value;
        }

        /// <summary>The registered Q-Project plug-in assembly and its steps as "name at stage" (null, none when none).</summary>
        private Tuple<pluginassembly, string[]> PlugIns()
        {
            // Looked up by assembly name; when several match, the first one is used.
            BusinessEntity[] found = crm.crmService.RetrieveMultiple(new QueryByAttribute { EntityName = "pluginassembly", ColumnSet = new AllColumns(), Attributes = new[] { "name" }, Values = new object[] { "OBVAZA.ProjectPlugins" } }).BusinessEntities;
            if (found.Length == 0) return Tuple.Create((pluginassembly)null, new string[0]);
            pluginassembly assembly = (pluginassembly)found[0];
            QueryByAttribute steps = new QueryByAttribute { EntityName = "sdkmessageprocessingstep", ColumnSet = new AllColumns(), Attributes = new[] { "pluginassemblyid" }, Values = new object[] { assembly.pluginassemblyid.Value } };
            // Steps are read as DynamicEntities, and each is turned into its name, " at ", and its
            // stage value. Single throws if a step lacks either property.
            return Tuple.Create(assembly, ((RetrieveMultipleResponse)crm.crmService.Execute(new RetrieveMultipleRequest { Query = steps, ReturnDynamicEntities = true })).BusinessEntityCollection.BusinessEntities.Cast<DynamicEntity>()
                .Select(s => s.Properties.OfType<StringProperty>().Single(p => p.Name == "name").Value + " at " + s.Properties.OfType<PicklistProperty>().Single(p => p.Name == "stage").Value.Value).ToArray());
        }

        /// <summary>
        /// XPaths into the exported documents: QProjectArea finds the tool's own area, and
        /// QSettings finds its subarea under the Settings area and group.
        /// </summary>
        private const string QProjectArea = "//Area[@Id='qproject']", QSettings = "//Area[@Id='Settings']/Group[@Id='Settings']/SubArea[@Id='qproject_settings']";
        /// <summary>
        /// Items of the project's menu with the given title; the full set counts 5.
        /// </summary>
        private const string ProjectMenu = "//Entities/Entity[@name='obvaza_q_project']/MenuBar/CustomMenus/Menu[Titles/Title/@Text='Q-Project More Actions']/MenuItem";
        private const string TaskMenuItems = "//Entities/Entity[@name='obvaza_q_projecttask']/MenuBar/CustomMenus/Menu/MenuItem";
        /// <summary>
        /// Any invoice button, on the toolbar or in the grid, whose URL contains the InvoiceFrame
        /// page.
        /// </summary>
        private const string InvoiceButtons = "//Entities/Entity[@name='invoice']//Button[contains(@Url,'Project/InvoiceFrame.aspx')]";
        /// <summary>
        /// Titles of sample entries, which must be gone after installation.
        /// </summary>
        private const string SampleItems = "//IsvConfig//Title[@Text='ISV' or @Text='ISV.NEW' or @Text='Test' or @Text='Web Only' or @Text='Both' or @Text='Coming Soon...']";

        /// <summary>
        /// Load fills the combo with a placeholder first, then the organization found by discovery,
        /// and selects the organization.
        /// </summary>
        [Fact]
        public void LoadListsTheOrganizationFromDiscovery()
        {
            frmMain form = Open();

            ComboBox orgs = Get<ComboBox>(form, "cboOrgs");
            ListItem org = (ListItem)orgs.SelectedItem;
            Assert.Equal(new[] { "<select an organization>", "Q-Project" }, orgs.Items.Cast<ListItem>().Select(i => i.Text));
            // A ListItem keeps the organization name in sValue and its id in value; the id is
            // compared with WhoAmI's answer.
            Assert.Equal(CrmServerFixture.OrganizationName, org.sValue);
            Assert.Equal(((WhoAmIResponse)crm.crmService.Execute(new WhoAmIRequest())).OrganizationId, org.value);
            Assert.False(orgs.Enabled);
            Assert.True(Get<Button>(form, "btnRun").Visible);
            Assert.True(Get<Button>(form, "btnInstall").Visible);
        }

        [Fact]
        public void InstallThenRemoveRunTheirChains()
        {
            // In install mode, btnInstall is hidden and btnRun is relabelled. The click runs the
            // whole chain before it returns.
            frmMain install = Open("install");
            Assert.False(Get<Button>(install, "btnInstall").Visible);
            Assert.Equal("Install", Get<Button>(install, "btnRun").Text);
            Click(install, "btnRun_Click");

            Assert.Equal("Installation completed. Read text for any error.", Get<Label>(install, "lblWait").Text);
            Assert.True(Get<Button>(install, "btnNext").Visible);
            // IIS detection fails here and is logged, yet the rest of the chain still runs and the
            // completion label appears.
            Assert.Contains("Unable to detect IIS", Get<TextBox>(install, "txtLogOutput").Text);
            Assert.Equal(10001, Entity("obvaza_q_project").ObjectTypeCode.Value);
            Assert.Equal(AssociatedMenuBehavior.UseCollectionName, TaskMenu());
            XmlDocument siteMap = Export("sitemap"), isv = Export("isvconfig");
            Assert.Equal(4, Count(siteMap, QProjectArea + "/Group[@Id='qproject']/SubArea"));
            Assert.Equal(1, Count(siteMap, QSettings));
            Assert.Equal(5, Count(isv, ProjectMenu));
            Assert.Equal(2, Count(isv, InvoiceButtons));
            Assert.Equal(0, Count(isv, SampleItems));
            Assert.Equal(18, PlugIns().Item2.Length);
            Assert.Equal(7, ((organization)crm.crmService.Retrieve("organization", ((WhoAmIResponse)crm.crmService.Execute(new WhoAmIRequest())).OrganizationId, new AllColumns())).isvintegrationcode.Value);
            // Ordinal sorting puts uppercase before lowercase, so "C…" and "S…" come before the
            // "isv_…" names and the order is stable.
            Assert.Equal(new[] { "CustomizationsBeforeInstall.zip", "SiteMap_xml_before_install_1.xml", "isv_config_before_AccountButtonRemove_1.xml", "isv_config_before_ButtonRemove_1.xml", "isv_config_before_install_1.xml" }, Backups().OrderBy(n => n, StringComparer.Ordinal));

            // A second form in remove mode undoes what the install left behind.
            frmMain remove = Open("remove");
            Assert.Equal("Uninstall", Get<Button>(remove, "btnRun").Text);
            Click(remove, "btnRun_Click");

            Assert.Equal("Uninstall completed. Read text for any error.", Get<Label>(remove, "lblWait").Text);
            // btnRun stays disabled once the uninstall has finished.
            Assert.False(Get<Button>(remove, "btnRun").Enabled);
            Assert.Equal(AssociatedMenuBehavior.DoNotDisplay, TaskMenu());
            siteMap = Export("sitemap");
            isv = Export("isvconfig");
            Assert.Equal(0, Count(siteMap, QProjectArea) + Count(siteMap, QSettings));
            Assert.Equal(0, Count(isv, ProjectMenu) + Count(isv, TaskMenuItems) + Count(isv, InvoiceButtons));
            Assert.Null(PlugIns().Item1);
            Assert.Contains("isv_config_before_remove_1.xml", Backups());
            Assert.Contains("SiteMap_xml_before_remove_1.xml", Backups());
            Assert.Contains("CustomizationsBeforeDisable.zip", Backups());
        }

        [Fact]
        public void ImportEntitiesThenRemoveEntitiesHidesTheRelationshipMenus()
        {
            // Opened with no auto flag; the handlers are clicked one by one.
            frmMain form = Open();
            Click(form, "btnImportEntities_Click");

            Assert.Equal("Completed Sucessfully", Get<Label>(form, "lblImportEntitiesStatus").Text);
            Assert.Equal(10002, Entity("obvaza_q_projecttask").ObjectTypeCode.Value);
            Assert.Contains(Entity("obvaza_q_project").OneToManyRelationships, r => r.ReferencingEntity == "obvaza_q_projecttask");
            PicklistAttributeMetadata dependencyType = (PicklistAttributeMetadata)((RetrieveAttributeResponse)crm.metaService.Execute(new RetrieveAttributeRequest { EntityLogicalName = "obvaza_q_projecttaskdependency", LogicalName = "obvaza_dependencytype" })).AttributeMetadata;
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, dependencyType.Options.Select(o => o.Value.Value)); // the types TaskDependency offers
            Assert.Equal(AssociatedMenuBehavior.UseCollectionName, TaskMenu());
            Assert.Contains("CustomizationsBeforeInstall.zip", Backups());

            Click(form, "btnRemoveEntities_Click");

            Assert.Equal("Completed Sucessfully", Get<Label>(form, "lblImportEntitiesStatus").Text);
            EntityMetadata project = Entity("obvaza_q_project");
            // Every one-to-many and many-to-one relationship of the project hides its associated
            // menu.
            Assert.All(project.OneToManyRelationships.Concat(project.ManyToOneRelationships), r => Assert.Equal(AssociatedMenuBehavior.DoNotDisplay, r.AssociatedMenuBehavior.Value));
            // On many-to-many relationships, both sides must be hidden.
            Assert.All(project.ManyToManyRelationships, r => Assert.Equal(new[] { AssociatedMenuBehavior.DoNotDisplay, AssociatedMenuBehavior.DoNotDisplay }, new[] { r.Entity1AssociatedMenuBehavior.Value, r.Entity2AssociatedMenuBehavior.Value }));
            Assert.Contains("CustomizationsBeforeDisable.zip", Backups());
        }

        [Fact]
        public void ModifySiteMapThenUnModifySiteMap()
        {
            frmMain form = Open();
            Click(form, "btnSitemap_Click");

            XmlDocument siteMap = Export("sitemap");
            Assert.Equal("Completed Sucessfully", Get<Label>(form, "lblSiteMapStatus").Text);
            Assert.Equal(new[] { "obvaza_q_project", "obvaza_q_projecttask", "obvaza_q_projectjob", "obvaza_qprojectrisk" },
                siteMap.SelectNodes(QProjectArea + "/Group/SubArea/@Entity").Cast<XmlNode>().Select(n => n.Value));
            // The settings subarea points to the settings page by a relative URL.
            Assert.Equal("../../ISV/OBVAZA/BRIVELIX/Project/qprojectsettings.aspx", siteMap.SelectSingleNode(QSettings + "/@Url").Value);
            string icon = siteMap.SelectSingleNode(QProjectArea + "/@Icon").Value;
            // The area icon must resolve to a real file in the pages' folder.
            Assert.True(IsPageFile(icon), icon);
            Assert.Contains("SiteMap_xml_before_install_1.xml", Backups());

            Click(form, "btnSiteMapRemove_Click");

            siteMap = Export("sitemap");
            Assert.Equal("Completed Sucessfully", Get<Label>(form, "lblSiteMapStatus").Text);
            Assert.Equal(0, Count(siteMap, QProjectArea) + Count(siteMap, QSettings));
            // Removal takes out only its own entries; the administration subarea of Settings
            // remains.
            Assert.Equal(1, Count(siteMap, "//Area[@Id='Settings']/Group/SubArea[@Id='nav_administration']"));
            Assert.Contains("SiteMap_xml_before_remove_1.xml", Backups());
        }

        [Fact]
        public void ModifyIsvConfigThenUnModifyIsvConfig()
        {
            frmMain form = Open();
            Click(form, "btnISVConfig_Click");

            XmlDocument isv = Export("isvconfig");
            Assert.Equal("Completed Sucessfully", Get<Label>(form, "lblISVStatus").Text);
            Assert.Equal(5, Count(isv, ProjectMenu));
            Assert.NotEqual(0, Count(isv, TaskMenuItems));
            // One button on the invoice form's toolbar and one on its grid menu bar, which
            // together make up the two InvoiceButtons.
            Assert.Equal(1, Count(isv, "//Entities/Entity[@name='invoice']/ToolBar/Button[contains(@Url,'Project/InvoiceFrame.aspx')]"));
            Assert.Equal(1, Count(isv, "//Entities/Entity[@name='invoice']/Grid/MenuBar/Buttons/Button[contains(@Url,'Project/InvoiceFrame.aspx')]"));
            foreach (XmlNode url in isv.SelectNodes("//@Url[contains(., 'ISV/OBVAZA/BRIVELIX/Project/')]")) // each names a page there is
                Assert.True(IsPageFile(url.Value), url.Value);
            Assert.Contains("isv_config_before_install_1.xml", Backups());

            Click(form, "btnISVRemove_Click");

            isv = Export("isvconfig");
            Assert.Equal("Completed Sucessfully", Get<Label>(form, "lblISVStatus").Text);
            Assert.Equal(0, Count(isv, ProjectMenu) + Count(isv, TaskMenuItems) + Count(isv, InvoiceButtons));
            Assert.Contains("isv_config_before_remove_1.xml", Backups());
        }

        [Fact]
        public void SetupIisAndCleanIisEndAtUnableToDetectIis()
        {
            frmMain form = Open();
            Click(form, "btnSetupIIS_Click");
            Assert.Equal("Unable to detect IIS", Get<Label>(form, "lblSetupIIS").Text);
            // Cleaning IIS fails the same way as setting it up, so the log gets the line once for
            // each click.
            Click(form, "btnIISClean_Click");
            Assert.Equal("Unable to detect IIS", Get<Label>(form, "lblSetupIIS").Text);
            Assert.Equal(2, Get<TextBox>(form, "txtLogOutput").Lines.Count(l => l == "Unable to detect IIS"));
        }

        [Fact]
        public void RegisterPlugInsThenRemovePlugIns()
        {
            frmMain form = Open();
            Click(form, "btnRegisterPlugIns_Click");

            Tuple<pluginassembly, string[]> registered = PlugIns();
            Assert.Equal("Completed Sucessfully", Get<Label>(form, "lblRegisterPlugIns").Text);
            // The assembly is registered by file name.
            Assert.Equal("OBVAZA.ProjectPlugins.dll", registered.Item1.path);
            Assert.Equal(2, registered.Item1.isolationmode.Value);
            Assert.Equal(18, registered.Item2.Length);
            Assert.Equal(new[] { "OBVAZA.ProjectPlugins.DeleteProject: Delete of obvaza_q_project at 10", "OBVAZA.ProjectPlugins.DeleteTask: Delete of obvaza_q_projecttask at 10" }, // before the delete, so a refusal stops it
                registered.Item2.Where(s => s.Contains(": Delete of ")).OrderBy(s => s, StringComparer.Ordinal));

            // After removal, no assembly of that name is left.
            Click(form, "btnRemovePlugins_Click");

            Assert.Equal("Completed Sucessfully", Get<Label>(form, "lblRegisterPlugIns").Text);
            Assert.Null(PlugIns().Item1);
        }

        [Fact]
        public void UpdateReportsTheUnreachableVendorInAMessageBox()
        {
            frmMain form = Open();
            string shown = null;
            // A Windows Forms timer ticks on this thread. The message box's modal loop keeps
            // pumping messages while Click is blocked, so Tick can run then.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // The error message box the code shows; closed as the user would.
                timer.Tick += (s, e) =>
                {
                    // Any open form other than the main one is the box. Until it appears, the tick
                    // does nothing and waits for the next one.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                    if (box == null) return;
                    shown = box.Text;
                    box.Close();
                };
                timer.Start();
                // Returns only once the box has been closed; the using block then disposes the
                // timer.
                Click(form, "btnUpdate_Click");
            }
            Assert.Equal("Error", shown);
        }

        [Fact]
        public void NextExitsAndAppendsTheLogToConfigLog()
        {
            // On a thread of its own, as Application.Exit ends that thread's message loop.
            Exception error = null;
            // An assertion failing on another thread would not fail the test, so the exception is
            // kept and checked after Join.
            Thread ui = new Thread(() =>
            {
                try
                {
                    frmMain form = Open();
                    Click(form, "btnSetupIIS_Click");
                    Click(form, "btnNext_Click");
                    Assert.False(form.Visible);
                }
                catch (Exception e) { error = e; }
            });
            // Windows Forms needs a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ui.Join();
            Assert.Null(error);
            // The log is appended with what this run wrote, and it ends with the two lines from
            // the IIS setup.
            Assert.EndsWith("Checking IIS Version" + Environment.NewLine + "Unable to detect IIS" + Environment.NewLine, File.ReadAllText(Path.Combine(dir, "configlog.txt")));
        }
    }
}
