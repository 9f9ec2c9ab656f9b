/*
 * Holds an organisation's license: its name, the licensed user count and a validity period,
 * serialized through ISerializable with one named entry per field.
 */
using System;
using System.Web;
using System.Runtime.Serialization;

namespace OBVAZA.Project
{
    [Serializable]
    public class License : ISerializable
    {
        public string OrgName;
        public int licensedUsers;
        public DateTime startDate;        
        public DateTime endDate;
   
        
        /// <summary>
        /// Fills fixed sample values.
        /// </summary>
        public License()
        {
          OrgName = "Example Trading Co";
          licensedUsers = 5;
          startDate = new DateTime(2010, 11, 1);
          endDate = new DateTime(2010, 12, 15, 23, 59, 59);
        }


        /// <summary>
        /// Reads back the four names GetObjectData writes. Renaming an entry on either side makes
        /// stored data unreadable, because GetValue throws when a name is missing.
        /// </summary>
        public License(SerializationInfo info, StreamingContext ctxt)
        {

            OrgName = (String)info.GetValue("OrgName", typeof(string));
            licensedUsers = (int)info.GetValue("licensedUsers", typeof(int));
            startDate = (DateTime)info.GetValue("startDate", typeof(DateTime));
            endDate = (DateTime)info.GetValue("endDate", typeof(DateTime));
          
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {

            info.AddValue("OrgName", OrgName);
            info.AddValue("licensedUsers", licensedUsers);
            info.AddValue("startDate",startDate);
            info.AddValue("endDate", endDate);

        }
 
    }
}
