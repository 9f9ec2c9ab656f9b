// Generated-style accessor for the tool's embedded resources (the .resx designer class is not in the
// repository): the customization zips built from Customizations/ and the spinner image (a blank placeholder).
namespace OBVAZA.QProject.Configuration.Properties
{
    using System.Drawing;
    using System.IO;

    internal class Resources
    {
        internal static byte[] _001_q_project_entities
        {
            get { return GetBytes("_001_q_project_entities.zip"); }
        }

        internal static byte[] _001_q_project_entities_a_and_c
        {
            get { return GetBytes("_001_q_project_entities_a_and_c.zip"); }
        }

        internal static Bitmap spinner3_bluey
        {
            get { return new Bitmap(GetStream("spinner3_bluey.gif")); }
        }

        private static Stream GetStream(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("OBVAZA.QProject.Configuration.Resources." + name);
        }

        private static byte[] GetBytes(string name)
        {
            using (Stream stream = GetStream(name))
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
