using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace FieldsHelper
{
    /// <summary>
    /// XmlSerializer writes these values by name, so renaming a member changes the stored maps.
    /// </summary>
    public enum DocumentAreas : long
    {
        Header = -1,
        Body = 0,
        Footer = 1
    }

	/// <summary>
	/// Summary description for Field.
	/// </summary>
	[Serializable()]
    public abstract class Field : ICloneable
	{
        // Abstract base class providing most the properties common to
        // InternalField and UserInputField

        // The 'get' below extends the base combining the FieldBegin,DisplayText, and FieldEnd
        public string DisplayTextComplete
        {
            get
            {
                return FieldBegin + DisplayText + FieldEnd;
            }
        }

        /// <summary>
        /// Makes a deep copy through BinaryFormatter. Every subclass and every field type,
        /// including rowMapping's dictionary, must be [Serializable], or Serialize throws.
        /// </summary>
        public object Clone()
        {
            MemoryStream aMemoryStream = new MemoryStream();
            BinaryFormatter aBinaryFormatter = new BinaryFormatter();

            //Serialize the object to memoryStream.
            aBinaryFormatter.Serialize(aMemoryStream, this);

            //Move to begining of memory stream
            aMemoryStream.Position = 0;

            //Deserialize memoryStream object back to object.
            object obj = aBinaryFormatter.Deserialize(aMemoryStream);

            aMemoryStream.Close();

            return obj;
        }

        public string FieldBegin = "";
        public string FieldEnd = "";
        public string Name = "";
		public string DisplayText = "";
		public string ReportText = "{EMPTY}";
        
        /// <summary>
        /// ReportImage is dropped by Serialize and Deserialize, but Clone keeps it.
        /// </summary>
        [XmlIgnore]
		public byte[] ReportImage = null;
		public DocumentAreas DocumentArea = DocumentAreas.Body;

		/// <summary>
		/// An empty ParentID marks a top-level field; InsertDocumentMap attaches such fields under
		/// the target parent.
		/// </summary>
		public string ParentID = "";
		public string Id = "";

		public int StartPosition = 0;
		public int EndPosition= 0;
	}

    [Serializable()]
	public class JumpPointField : Field
	{
		public string NamePhonetic = "";
		public bool Handled = false;
        public bool VoiceEnabled = true;
        

        public JumpPointField()
		{
            // DEID has brackets around the field names
            FieldBegin = "[";
            FieldEnd = "]";
		}
	}


    [Serializable()]
    public class UserInputField : JumpPointField
    {
        // jump pt with no initial REPORT_TEXT
        
        public bool Approved = false;
        
        public UserInputField() : base()
        {
            // User Inputs are naturally descendents of JumpPointField
            ReportText = "";
            FieldBegin = "[";
            FieldEnd = "]";
        }

    }


    /// <summary>
    /// Does not derive from JumpPointField, so it is absent from JumpPoints and from both editable
    /// lists. FinalizeMap also keeps it.
    /// </summary>
    [Serializable()]
    public class DataField : Field
    {
        public bool Approved = false;
        public string DataWindow = "";
		public string XPathExpression = "";

        public SerializationTools.SerializableDictionary<decimal, string> rowMapping = null;
        
       
        public DataField()
        {
        }

        public string ControlName
        {
            get
            {
                //The Name is the name of the control in DEID that this DataField links to
                return this.Name;
            }
        }

    }

    [Serializable()]
    public class HybridField : DataField
    {
        public HybridField()
        {
        }
    }

    /// <summary>
    /// Derives from JumpPointField, so it appears in JumpPoints and survives FinalizeMap. It has no
    /// opening delimiter and a trailing space as the closing one.
    /// </summary>
    [Serializable()]
    public class InternalField : JumpPointField
    {
        public bool Approved = false;
        public bool Editable = false;

        public InternalField()
        {
            FieldBegin = "";
            FieldEnd = " ";

        }
    }
}
