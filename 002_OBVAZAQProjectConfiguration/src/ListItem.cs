/*
 * Pairs display text with a secondary string and a Guid as one selectable entry, and ToString
 * gives back the text. Equality and hashing both use only Text and the Guid, so two items that
 * differ only in sValue count as equal.
 */
using System;

namespace OBVAZA.QProject.Configuration
{
    public class ListItem
    {
        public String Text;
        public String sValue;
        public Guid value;

        public ListItem()
        {
            this.Text = String.Empty;
            this.value = Guid.Empty;
            this.sValue=String.Empty;
        }
        public ListItem(String sText,String otherText,Guid gValue)
        {
            this.Text = sText;
            this.value = gValue;
            this.sValue = otherText;
        }
        public override String ToString()
        {
            return this.Text;
        }
        public override int GetHashCode()
        {
            // Hashes what Equals compares, so equal items meet in hashed collections.
            return (this.Text == null ? 0 : this.Text.GetHashCode()) ^ this.value.GetHashCode();
        }
        /// <summary>
        /// Only an object of exactly the ListItem type can match, so an instance of a subclass
        /// never equals one. The lowercased Guid strings compare the same way the Guids themselves
        /// would.
        /// </summary>
        public override bool Equals(object obj)
        {
            ListItem objItem=null;
            if(obj!=null)
            {
                if(obj.GetType()==typeof(ListItem))
                {
                    objItem=(ListItem)obj;
                    if(objItem.Text==this.Text && objItem.value.ToString().ToLower()==this.value.ToString().ToLower())
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
    }
}
