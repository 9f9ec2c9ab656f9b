// Stand-in for the Microsoft Dynamics CRM 4.0 server's organization database: the records and customizations of
// its one organization, kept in memory and saved to one XML file (crm.xml in $CRM_DATA_DIR, else in App_Data).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using BRIVELIX.WebServiceWrapper.CrmSdk;

namespace CrmServer
{
    public class Field
    {
        [XmlAttribute] public string Name;
        public object Value;
    }

    /// <summary>One record: attribute values are CrmSdk value types, strings, state names or Rec[] (entity arrays).</summary>
    public class Rec
    {
        [XmlAttribute] public string Entity;
        [XmlAttribute] public Guid Id;
        [XmlElement("Field")] public List<Field> Fields = new List<Field>();

        public object Get(string name)
        {
            Field f = Fields.Find(x => x.Name == name);
            return f == null ? null : f.Value;
        }

        public void Set(string name, object value)
        {
            Fields.RemoveAll(x => x.Name == name);
            if (value != null) Fields.Add(new Field { Name = name, Value = value });
        }

        public static Rec Of(string entity, params object[] pairs)
        {
            Rec r = new Rec { Entity = entity };
            for (int i = 0; i < pairs.Length; i += 2) r.Set((string)pairs[i], pairs[i + 1]);
            return r;
        }
    }

    public class State
    {
        public Guid OrganizationId, UserId;
        public string Customizations;
        public List<Rec> Records = new List<Rec>();
    }

    public static class Store
    {
        public const string Ns = "http://schemas.microsoft.com/crm/2007/WebServices";
        static readonly object Lock = new object();
        static readonly XmlSerializer Serializer = new XmlSerializer(typeof(State),
            Records.PropertyTypes.Keys.Where(t => t != typeof(string)).Concat(new[] { typeof(Rec[]) }).ToArray());
        // Entities owned by the organization rather than by a user (no ownerid).
        static readonly string[] OrgOwned = { "organization", "systemuser", "calendar", "pluginassembly",
            "sdkmessageprocessingstep", "sdkmessageprocessingstepimage", "uom", "uomschedule", "pricelevel", "equipment" };

        public static State S;
        public static XmlDocument Custom;

        public static string OrgName
        {
            get { return ConfigurationManager.AppSettings["OrganizationName"]; }
        }

        static string FilePath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("CRM_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "crm.xml");
            }
        }

        /// <summary>Runs one service call on the loaded state; every error reaches the caller as CRM's SOAP fault.</summary>
        public static T Run<T>(Func<T> call)
        {
            // Every call runs one at a time under this single lock, while the CRM server serves
            // calls in parallel.
            lock (Lock)
            {
                try
                {
                    Open();
                    return call();
                }
                catch (SoapException) { throw; }
                catch (Exception e) { throw Fault(e.Message); }
            }
        }

        public static SoapException Fault(string message)
        {
            XmlNode detail = new XmlDocument().CreateNode(XmlNodeType.Element, SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);
            // Every error carries this same code, whereas CRM gives each kind of error its own
            // code.
            detail.InnerXml = "<error><code>0x80040217</code><description>" + SecurityElement.Escape(message) + "</description></error>";
            return new SoapException(message, SoapException.ServerFaultCode, "", detail);
        }

        // The saved state, or a new organization: default customizations, the organization with its business
        // closure calendar and the system user who is every caller.
        static void Open()
        {
            if (S != null) return;
            Custom = new XmlDocument();
            if (File.Exists(FilePath))
            {
                using (Stream f = File.OpenRead(FilePath)) S = (State)Serializer.Deserialize(f);
                Custom.LoadXml(S.Customizations);
                return;
            }
            using (Stream d = typeof(Store).Assembly.GetManifestResourceStream("Defaults.xml")) Custom.Load(d);
            S = new State { OrganizationId = Guid.NewGuid(), UserId = Guid.NewGuid() };
            Create(Rec.Of("systemuser", "systemuserid", new Key(S.UserId), "firstname", "CRM", "lastname", "Administrator"));
            Guid calendar = Create(Rec.Of("calendar", "calendarrules", new Rec[0]));
            Create(Rec.Of("organization", "organizationid", new Key(S.OrganizationId), "name", OrgName, "businessclosurecalendarid", new UniqueIdentifier(calendar)));
        }

        public static void Save()
        {
            S.Customizations = Custom.OuterXml;
            using (Stream f = File.Create(FilePath)) Serializer.Serialize(f, S);
        }

        public static Rec Find(string entity, Guid id)
        {
            Metadata.Require(entity);
            Rec r = S.Records.Find(x => x.Entity == entity && x.Id == id);
            if (r == null) throw Fault(entity + " With Id = " + id + " Does Not Exist");
            return r;
        }

        public static bool IsNull(object v)
        {
            System.Reflection.PropertyInfo p = v.GetType().GetProperty("IsNull");
            return p != null && (bool)p.GetValue(v, null);
        }

        // contact and systemuser keep fullname from the first and last names, and an activity its scheduled
        // duration from its scheduled start and end, as CRM does.
        static void Derive(Rec r)
        {
            // fullname is always the first name, a space and the last name here, whereas CRM
            // follows the organization's full-name format setting.
            if ((r.Entity == "contact" || r.Entity == "systemuser") && (r.Get("firstname") != null || r.Get("lastname") != null))
                r.Set("fullname", (r.Get("firstname") + " " + r.Get("lastname")).Trim());
            CrmDateTime start = r.Get("scheduledstart") as CrmDateTime, end = r.Get("scheduledend") as CrmDateTime;
            if (start != null && end != null)
                r.Set("scheduleddurationminutes", new CrmNumber((int)(end.UserTime - start.UserTime).TotalMinutes));
        }

        /// <summary>Adds a record with the system attributes CRM sets: key, created/modified on and by, owner, state and status, bit defaults.</summary>
        public static Guid Create(Rec r)
        {
            Metadata.Require(r.Entity);
            r.Fields.RemoveAll(f => IsNull(f.Value) || f.Name == "statecode");
            string pk = Metadata.PrimaryKey(r.Entity);
            Key key = r.Get(pk) as Key;
            r.Id = key != null && key.Value != Guid.Empty ? key.Value : Guid.NewGuid();
            if (S.Records.Exists(x => x.Id == r.Id)) throw Fault("Cannot insert duplicate key.");
            r.Set(pk, new Key(r.Id));
            Lookup user = new Lookup("systemuser", S.UserId);
            r.Set("createdon", new CrmDateTime(DateTime.Now));
            r.Set("modifiedon", new CrmDateTime(DateTime.Now));
            r.Set("createdby", user);
            r.Set("modifiedby", user);
            if (!OrgOwned.Contains(r.Entity) && r.Get("ownerid") == null) r.Set("ownerid", new Owner("systemuser", S.UserId));
            r.Set("statecode", pk == "activityid" ? "Open" : "Active");
            if (r.Get("statuscode") == null) r.Set("statuscode", new Status(1));
            if (r.Entity == "invoice" && r.Get("invoicenumber") == null) r.Set("invoicenumber", "INV-" + (1001 + S.Records.Count(x => x.Entity == "invoice")).ToString("00000") + "-" + r.Id.ToString("N").Substring(0, 6).ToUpperInvariant());
            foreach (string bit in Metadata.AttributesOfType(r.Entity, "bit"))
                if (r.Get(bit) == null) r.Set(bit, new CrmBoolean(false));
            Derive(r);
            S.Records.Add(r);
            Save();
            return r.Id;
        }

        /// <summary>Writes the given attributes (IsNull ones are cleared); the key says which record.</summary>
        public static void Update(Rec input)
        {
            string pk = Metadata.PrimaryKey(input.Entity);
            Key key = input.Get(pk) as Key;
            if (key == null) throw Fault("The key attribute " + pk + " must be specified for an update of " + input.Entity + ".");
            Rec r = Find(input.Entity, key.Value);
            foreach (Field f in input.Fields)
                if (f.Name != pk && f.Name != "statecode" && f.Name != "createdon") r.Set(f.Name, IsNull(f.Value) ? null : f.Value);
            r.Set("modifiedon", new CrmDateTime(DateTime.Now));
            Derive(r);
            Save();
        }

        public static void Delete(string entity, Guid id)
        {
            // Only this one record is removed. CRM also deletes or unlinks related records, as the
            // delete cascade setting of each relationship directs.
            S.Records.Remove(Find(entity, id));
            Save();
        }
    }
}
