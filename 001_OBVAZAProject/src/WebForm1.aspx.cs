/*
 * On page load, serializes a new License with BinaryFormatter, prefixes the byte count to its
 * Base64 text and passes that string to JobHelper.Encrypt.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using OBVAZA.Project;
using BRIVELIX.WebServiceWrapper;


namespace OBVAZA.Project
{
    public partial class WebForm1 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            try
            {
// Create a License object.
                License LicenseContent = new License();

                BinaryFormatter formatter = new BinaryFormatter();

                //convert obj to byte for encryption  
                byte[] buffer;
                MemoryStream ms = new MemoryStream();

                BinaryFormatter bFormatter = new BinaryFormatter();

                bFormatter.Serialize(ms, LicenseContent);
                int length = (int)ms.Length;
                // GetBuffer returns the stream's whole internal array, which can be longer than
                // the data written, so length limits the conversion below to the serialized bytes.
                buffer = ms.GetBuffer();
                // For example, 312 serialized bytes give "312:" followed by their Base64 text.
                string strSerObj = length + ":" + Convert.ToBase64String(buffer, 0, length);
                string sEncryptLic = JobHelper.Encrypt(strSerObj);
            }

                   catch { }
        }



    }
}
