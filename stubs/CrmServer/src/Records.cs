// Stand-in for the Microsoft Dynamics CRM 4.0 server's entity layer: typed entities (004's CrmSdk classes, by
// reflection) and DynamicEntity to and from stored records, and the display values CRM adds to returned ones.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BRIVELIX.WebServiceWrapper.CrmSdk;

namespace CrmServer
{
    public static class Records
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        // The DynamicEntity property class for each value type (strings are StringProperty, statecode StateProperty).
        public static readonly Dictionary<Type, Type> PropertyTypes = typeof(Property).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(Property)) && t != typeof(StateProperty))
            .ToDictionary(t => t.GetProperty("Value").PropertyType);

        public static object ValueOf(object o)
        {
            PropertyInfo p = o is string ? null : o.GetType().GetProperty("Value");
            return p == null ? o : p.GetValue(o, null);
        }

        public static Rec ToRec(BusinessEntity e)
        {
            DynamicEntity d = e as DynamicEntity;
            Rec r = new Rec { Entity = d != null ? d.Name : e.GetType().Name };
            if (d != null)
            {
                foreach (Property p in d.Properties ?? new Property[0]) r.Set(p.Name, ValueOf(p));
                return r;
            }
            foreach (PropertyInfo p in e.GetType().GetProperties())
            {
                object v = p.GetValue(e, null);
                r.Set(p.Name, v is BusinessEntity[] ? ((BusinessEntity[])v).Select(ToRec).ToArray() : v);
            }
            return r;
        }

        /// <summary>The record as its typed class (DynamicEntity when asked or when 004 has no class), with the asked columns and the key.</summary>
        public static BusinessEntity ToEntity(Rec r, ColumnSetBase columns, bool dynamic)
        {
            string[] wanted = columns is ColumnSet ? ((ColumnSet)columns).Attributes ?? new string[0] : null;
            string pk = Metadata.PrimaryKey(r.Entity);
            List<Field> fields = r.Fields.Where(f => wanted == null || wanted.Contains(f.Name) || f.Name == pk).ToList();
            foreach (Field f in fields) Decorate(r.Entity, f);
            Type t = dynamic ? null : typeof(BusinessEntity).Assembly.GetType(typeof(BusinessEntity).Namespace + "." + r.Entity);
            if (t == null || !t.IsSubclassOf(typeof(BusinessEntity)))
                return new DynamicEntity { Name = r.Entity, Properties = fields.Where(f => !(f.Value is Rec[])).Select(ToProperty).ToArray() };
            BusinessEntity e = (BusinessEntity)Activator.CreateInstance(t);
            foreach (PropertyInfo p in t.GetProperties())
            {
                Field f = fields.Find(x => x.Name == p.Name);
                if (f == null) continue;
                try { p.SetValue(e, Cast(f.Value, p.PropertyType), null); }
                catch (Exception) { }
            }
            return e;
        }

        static Property ToProperty(Field f)
        {
            Property p = f.Name == "statecode" ? new StateProperty() : (Property)Activator.CreateInstance(PropertyTypes[f.Value.GetType()]);
            p.Name = f.Name;
            p.GetType().GetProperty("Value").SetValue(p, f.Value, null);
            return p;
        }

        // A stored value as the typed property's type: entity arrays, state names into StateInfo, a Key where a
        // Lookup is declared and the like (Value, type and name carried over).
        static object Cast(object v, Type type)
        {
            if (type.IsInstanceOfType(v)) return v;
            Rec[] rs = v as Rec[];
            if (rs != null)
            {
                Array a = Array.CreateInstance(type.GetElementType(), rs.Length);
                for (int i = 0; i < rs.Length; i++) a.SetValue(ToEntity(rs[i], null, false), i);
                return a;
            }
            object o = Activator.CreateInstance(type);
            PropertyInfo vp = type.GetProperty("Value");
            object raw = ValueOf(v);
            vp.SetValue(o, vp.PropertyType.IsEnum ? Enum.Parse(vp.PropertyType, raw.ToString()) : Convert.ChangeType(raw, vp.PropertyType, Inv), null);
            foreach (string n in new[] { "type", "name" })
            {
                PropertyInfo to = type.GetProperty(n), from = v.GetType().GetProperty(n);
                if (to != null && from != null) to.SetValue(o, from.GetValue(v, null), null);
            }
            return o;
        }

        // What CRM fills on a returned value: date and time parts, lookup names, picklist labels, formatted floats.
        static void Decorate(string entity, Field f)
        {
            CrmDateTime d = f.Value as CrmDateTime;
            DateTime t;
            if (d != null && DateTime.TryParse(d.Value, Inv, DateTimeStyles.None, out t))
            {
                d.date = t.ToString("M/d/yyyy", Inv);
                d.time = t.ToString("h:mm tt", Inv);
            }
            Lookup l = f.Value as Lookup;
            Rec target = l == null ? null : Store.S.Records.Find(x => x.Id == l.Value);
            if (target != null)
            {
                l.type = target.Entity;
                l.name = (target.Get("name") ?? target.Get("fullname") ?? target.Get(target.Entity.Split('_')[0] + "_name")) as string;
            }
            Picklist p = f.Value as Picklist;
            if (p != null) p.name = Metadata.OptionLabel(entity, f.Name, p.Value);
            CrmFloat n = f.Value as CrmFloat;
            if (n != null) n.formattedvalue = n.Value.ToString("N2", Inv);
        }
    }
}
