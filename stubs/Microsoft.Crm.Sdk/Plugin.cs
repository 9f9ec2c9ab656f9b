// Stands in for the plug-in framework of the Microsoft Dynamics CRM 4.0 SDK (microsoft.crm.sdk.dll):
// what CRM hands a plug-in, and the exception by which a plug-in refuses the operation.
using System;
using System.Collections.Generic;
using Microsoft.Crm.SdkTypeProxy;

namespace Microsoft.Crm.Sdk
{
    public interface IPlugin
    {
        void Execute(IPluginExecutionContext context);
    }

    public interface IPluginExecutionContext
    {
        PropertyBag InputParameters { get; }
        PropertyBag OutputParameters { get; }
        PropertyBag PreEntityImages { get; }
        PropertyBag PostEntityImages { get; }
        ICrmService CreateCrmService(bool useAdminContext);
    }

    /// <summary>Named values of a context; a name not held reads as null.</summary>
    public class PropertyBag
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public PropertyBag Properties { get { return this; } }

        public object this[string name]
        {
            get { object value; values.TryGetValue(name, out value); return value; }
            set { values[name] = value; }
        }

        public bool Contains(string name) { return values.ContainsKey(name); }
    }

    public class InvalidPluginExecutionException : Exception
    {
        public InvalidPluginExecutionException(string message) : base(message) { }
    }
}
