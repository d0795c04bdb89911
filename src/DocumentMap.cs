/*
 * Holds the fields placed in a document together with editor selection state, and round-trips the
 * whole object through XmlSerializer as a string or from an .xml file. Fields are added through
 * FieldInsert, which stamps ids from mSequence, and they form a tree through ParentID pointing at
 * another field's Id; GetChildFields, DeleteChildFields and InsertDocumentMap all walk that link.
 * The typed properties build a fresh filtered list on each read over the same field objects, so
 * editing an element changes the map but adding to a returned list does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using System.Windows.Forms;

using System.Xml;
using System.Xml.Serialization;

namespace FieldsHelper
{
    /// <summary>
    /// Each XmlInclude lets the serializer write and read that Field subclass inside the Fields
    /// list, tagged with its runtime type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DataField))]
    [XmlInclude(typeof(HybridField))]
    [XmlInclude(typeof(JumpPointField))]
    [XmlInclude(typeof(UserInputField))]
    [XmlInclude(typeof(InternalField))]
    [XmlInclude(typeof(Field))]
    public class DocumentMap
    {
        public enum FieldContentType
        {
            RTF,
            TEXT,
            IMAGE
        }

        /// <summary>
        /// Filled on deserialization through the getter-only Fields property, since XmlSerializer
        /// adds items to an existing list.
        /// </summary>
        private List<Field> _Fields = new List<Field>();

        private string mRTFComplete = "";

        string mDWCName = "";
        public string DWCName
        {
            get { return mDWCName; }
            set { mDWCName = value; }
        }

        /// <summary>
        /// NewFields and OldFields stay null until InsertDocumentMap runs, and each call replaces
        /// them; XmlIgnore keeps them out of the stored map.
        /// </summary>
        [XmlIgnore]
        public List<Field> NewFields
        {
            get { return mNewFields; }
        }

        [XmlIgnore]
        public List<Field> OldFields
        {
            get { return mOldFields; }
        }

        /// <summary>
        /// Includes UserInputField and InternalField instances as well, because both derive from
        /// JumpPointField.
        /// </summary>
        [XmlIgnore]
        public List<JumpPointField> JumpPoints
        {
            // Returns a list of only the jumpPoint fields because earlier 
            // versions of Map are only interested in those
            get
            {
                List<JumpPointField> JumpPoints = new List<JumpPointField>();
                foreach (Field aField in _Fields)
                {
                    if (aField is JumpPointField)
                    {
                        JumpPoints.Add((JumpPointField)aField);
                    }
                }
                return JumpPoints;
            }
        }

        [XmlIgnore]
        public List<UserInputField> UserInputs
        {
            // Returns a list of only the UserInput fields because earlier 
            // versions of Map are only interested in those
            get
            {
                List<UserInputField> Inputs = new List<UserInputField>();
                foreach (Field aField in _Fields)
                {
                    if (aField is UserInputField)
                    {
                        Inputs.Add((UserInputField)aField);
                    }
                }
                return Inputs;
            }
        }

        /// <summary>
        /// Includes HybridField instances too, since HybridField derives from DataField.
        /// </summary>
        [XmlIgnore]
        public List<DataField> DataFields
        {
            // Returns a list of only the DataField and HybridField fields 
            // because earlier versions of Map are only interested in those
            get
            {
                List<DataField> dataFields = new List<DataField>();
                foreach (Field aField in _Fields)
                {
                    if (aField is DataField)
                    {
                        dataFields.Add((DataField)aField);
                    }
                }
                return dataFields;
            }
        }

        [XmlIgnore]
        public List<InternalField> InternalFields
        {
            // Returns a list of only the InternalField fields because earlier 
            // versions of Map are only interested in those
            get
            {
                List<InternalField> internalFields = new List<InternalField>();
                foreach (Field aField in _Fields)
                {
                    if (aField is InternalField)
                    {
                        internalFields.Add((InternalField)aField);
                    }
                }
                return internalFields;
            }
        }

        /// <summary>
        /// Built from JumpPoints, so plain JumpPointField instances are always kept; only approved
        /// user inputs and non-editable internal fields are dropped.
        /// </summary>
        [XmlIgnore]
        public List<Field> AllEditableFields
        // Get all editable fields. 
        {
            get
            {
                //Only UserInputs where Approved=False and InternalFields where Editable=True
                List<Field> Fields = new List<Field>();
                foreach (JumpPointField jpf in JumpPoints)
                {
                    if (jpf is UserInputField)
                    {
                        UserInputField uif = (UserInputField)jpf;
                        // skip approved fields
                        if (uif.Approved == true)
                        {
                            continue;
                        }
                    }

                    if (jpf is InternalField)
                    {
                        InternalField iif = (InternalField)jpf;
                        // skip non-editable fields
                        if (iif.Editable == false)
                        {
                            continue;
                        }
                    }

                    Fields.Add(jpf);
                }
                return Fields;
            }
        }

        /// <summary>
        /// Same filter as AllEditableFields, but plain JumpPointField instances are skipped first,
        /// leaving only unapproved user inputs and editable internal fields.
        /// </summary>
        [XmlIgnore]
        public List<Field> RootLevelEditableFields
        // Get all editable fields that interests Reports (DD Tool). 
        {
            get
            {
                //Only UserInputs where Approved=False and InternalFields where Editable=True
                List<Field> Fields = new List<Field>();
                foreach (JumpPointField jpf in JumpPoints)
                {
                    if (!(jpf is UserInputField) && !(jpf is InternalField))
                    {
                        continue;
                    }

                    if (jpf is UserInputField)
                    {
                        UserInputField uif = (UserInputField)jpf;
                        // skip approved fields
                        if (uif.Approved == true)
                        {
                            continue;
                        }
                    }

                    if (jpf is InternalField)
                    {
                        InternalField iif = (InternalField)jpf;
                        // skip non-editable fields
                        if (iif.Editable == false)
                        {
                            continue;
                        }
                    }

                    Fields.Add(jpf);
                }
                return Fields;
            }
        }

        /// <summary>
        /// Returns the live list itself, unlike the filtered properties above.
        /// </summary>
        public List<Field> Fields
        {
            // Returns a list of all the fields
            get { return _Fields; }
        }

        public string RTFComplete
        {
            get { return mRTFComplete; }
            set { mRTFComplete = value; }
        }



        /// <summary>
        /// These public fields are serialized along with the field list, so selection state and
        /// mSequence survive a Serialize/Deserialize round trip.
        /// </summary>
        public int mDocumentLengthCached = 0;
        public int mPreviousSelectionLength = 0;
        public int mSelectionLength = 0;
        public int mSelectionStart = 0;
        public int mPreviousSelectionStart = 0;
        public string mSelectedText = "";
        public string mDisplayTextDefault = "...";

        public bool mIgnoreTextChange = false;

        /// <summary>
        /// Private, so XmlSerializer does not write them.
        /// </summary>
        List<FieldsHelper.Field> mNewFields = null;
        List<FieldsHelper.Field> mOldFields = null;


        /// <summary>
        /// Raised by every FieldInsert; Reset leaves it as is, so ids made after a reset keep
        /// counting up.
        /// </summary>
        public int mSequence = 0;

        public DocumentMap()
        {
            _Fields = new List<Field>();
        }

        /// <summary>
        /// Matches by Id rather than by reference, so a cloned copy removes the stored original;
        /// only the first match is removed.
        /// </summary>
        public void DeleteField(Field aField)
        {
            // delete passed in field from collection
            Field FieldToRemove = null;

            foreach (Field aFieldLoop in _Fields)
            {
                if (aFieldLoop.Id == aField.Id)
                {
                    FieldToRemove = aFieldLoop;
                    break;
                }
            }

            if (FieldToRemove != null)
            {
                _Fields.Remove(FieldToRemove);
            }
        }

        /// <summary>
        /// Removes the descendants only; aField itself stays in the list.
        /// </summary>
        public void DeleteChildFields(Field aField)
        {
            // delete all decendents of this field
            List<Field> Descendants = GetChildFields(aField);

            // Runs backwards so a removal cannot shift an index not yet visited. Contains compares
            // references, because Field does not override Equals.
            for (int i = (Fields.Count - 1); i >= 0; i--)
            {
                if (Descendants.Contains(Fields[i]))
                {
                    _Fields.Remove(Fields[i]);
                }
            }
        }


        /// <summary>
        /// With GenerateNewID true, mSequence 3 gives "3" + the current tick digits + "F". With
        /// false, an Id "12F" and mSequence 5 becomes "12F5". Either way mSequence then rises by
        /// one, so two inserts in a row get different suffixes.
        /// </summary>
        public string FieldInsert(Field aField, bool GenerateNewID)
        {
            // add a new Field at this location

            if (GenerateNewID == true)
            {
                aField.Id = string.Concat(mSequence, DateTime.Now.Ticks.ToString(), "F");
            }
            else
            {
                aField.Id = (aField.Id + mSequence);
            }
           
            mSequence++;
            _Fields.Add(aField);
            return aField.Id;
        }

        /// <summary>
        /// Clears the fields and five position counters but keeps mSequence, RTFComplete, DWCName
        /// and mSelectedText.
        /// </summary>
        public void Reset()
        {
            _Fields.Clear();
            mDocumentLengthCached = 0;
            mPreviousSelectionLength = 0;
            mSelectionLength = 0;
            mSelectionStart = 0;
            mPreviousSelectionStart = 0;
        }

        /// <summary>
        /// Depth-first: each direct child is followed at once by its own descendants. ParentID
        /// links must not form a cycle, or the recursion never ends.
        /// </summary>
        public List<Field> GetChildFields(Field aField)
        {
            List<Field> ChildFields = new List<Field>();
            foreach (Field aFieldLoop in Fields)
            {
                if (aField.Id == aFieldLoop.ParentID)
                {
                    ChildFields.Add(aFieldLoop);
                    ChildFields.AddRange(this.GetChildFields(aFieldLoop));
                }
            }
            return ChildFields;
        }


        /// <summary>
        /// A field matches when aType is its class or any base class, so asking for JumpPointField
        /// also finds UserInputField and InternalField instances. The first match in list order is
        /// returned, or null.
        /// </summary>
        public Field GetFieldById(string aId, Type aType)
        {
            // return a field with the matching Id
            foreach (Field aFieldLoop in Fields)
            {
                //loop up the type hierarchy until you find a matching type.
                Type t = aFieldLoop.GetType();
                // Comparing Type.Name ignores namespaces, so an unrelated class with the same
                // simple name would also match.
                while (t.Name != "Object")
                {
                    if (t.Name == aType.Name)
                    {
                        if (aFieldLoop.Id == aId) return aFieldLoop;
                    }
                    t = t.BaseType;
                }
            }
            return null;
        }

        /// <summary>
        /// Same type-hierarchy match as GetFieldById, but collects every field with the name
        /// instead of stopping at the first.
        /// </summary>
        public List<Field> GetFieldsByName(string aName, Type aType)
        {
            // return the fields with the matching name
            List<Field> FoundFields = new List<Field>();
            foreach (Field aFieldLoop in Fields)
            {
                //loop up the type hierarchy until you find a matching type.
                Type t = aFieldLoop.GetType();
                while (t.Name != "Object")
                {
                    if (t.Name == aType.Name)
                    {
                        if (aFieldLoop.Name == aName) FoundFields.Add(aFieldLoop);
                    }
                    t = t.BaseType;
                }
            }
            return FoundFields;
        }

        public Field GetFieldById(string aId)
        {
            // Every field derives from Field, so this matches on Id alone.
            return GetFieldById(aId, typeof(Field));
        }
        public List<Field> GetFieldByName(string aName)
        {
            return GetFieldsByName(aName, typeof(Field));
        }


        /// <summary>
        /// Loads the map stored beside aDocFile, e.g. "letter.doc" reads "letter.xml", and merges
        /// its fields into this map under aParentFieldID. With no such file both lists stay empty
        /// and an empty list is returned.
        /// </summary>
        public List<Field> InsertDocumentMap(string aParentFieldID, string aDocFile)
        {
            DocumentMap aInsertMap = new DocumentMap();
            mOldFields = new List<Field>();
            mNewFields = new List<Field>();

            // check to see if it has an xml
            if (File.Exists(Path.ChangeExtension(aDocFile, "xml")) == true)
            {
                FileStream fr = File.OpenRead(Path.ChangeExtension(aDocFile, "xml"));
                System.Xml.XmlTextReader xmlreader = new System.Xml.XmlTextReader(fr);
                // With no resolver the reader does not fetch external resources such as DTDs
                // referenced by the file.
                xmlreader.XmlResolver = null;
                XmlSerializer xmlser = new XmlSerializer(typeof(DocumentMap));
                try
                {
                    aInsertMap = (DocumentMap)xmlser.Deserialize(xmlreader);
                }
                finally
                {
                    fr.Close();
                    xmlreader.Close();
                }
                // Example with mSequence 2 and parent "P": field "7" with no parent gets ParentID
                // "P" and Id "72", and the child that pointed at "7" now points at "72"; that
                // child "8" then becomes "83".
                if (aInsertMap.Fields.Count > 0)
                {
                    foreach (Field aField in aInsertMap.Fields)
                    {
                        // Cloned before ParentID and Id change, so OldFields keeps the values as
                        // read from the file.
                        mOldFields.Add((Field)aField.Clone());
                        // if it doesn't have a parent reassign to our parent
                        if (string.IsNullOrEmpty(aField.ParentID)) aField.ParentID = aParentFieldID;

                        // update id's and ParentId's to reflect new values
                        string aOldId = aField.Id;
                        // Adds the loaded object itself to _Fields, so the entries in the returned
                        // list are the same instances as the stored fields.
                        FieldInsert(aField, false);
                        // update old references to the new one
                        foreach (Field i in aInsertMap.Fields)
                        {
                            if (i.ParentID == aOldId) i.ParentID = aField.Id;
                        }

                        mNewFields.Add(aField);
                    }
                }
            }
            return mNewFields;
        }

        /// <summary>
        /// Compares exact types, so only plain JumpPointField instances are removed; UserInputField
        /// and InternalField stay. Runs backwards so removals do not skip entries.
        /// </summary>
        public void FinalizeMap()
        {
            for (int i = (_Fields.Count - 1); i >= 0; i--)
            {
                if (_Fields[i].GetType() == typeof(JumpPointField))
                    _Fields.Remove(_Fields[i]);
            }
        }


        public string Serialize()
        {
            XmlSerializer aSerializer = new XmlSerializer(typeof(DocumentMap));

            XmlWriterSettings aXmlWriterSettings = new XmlWriterSettings();


            // We do not want Preamble wasting space.
            aXmlWriterSettings.Encoding = new UTF8Encoding(false);

            // Serialize it
            string aSerializationString;
            using (MemoryStream aMemStream = new MemoryStream())
            {
                XmlWriter aXMLWriter = System.Xml.XmlWriter.Create(aMemStream, aXmlWriterSettings);
                aSerializer.Serialize(aXMLWriter, this);
                // The writer is closed before ToArray so its buffered output reaches the stream.
                aXMLWriter.Close();
                aSerializationString = System.Text.Encoding.UTF8.GetString(aMemStream.ToArray());
            }
            return aSerializationString;
        }

        /// <summary>
        /// On a parse failure it shows the XML in a message box and returns null, so callers must
        /// handle a null map.
        /// </summary>
        public static DocumentMap Deserialize(string XMLString)
        {
            DocumentMap aMap = null;

            using (MemoryStream aMemStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(XMLString)))
            {
                System.Xml.XmlTextReader xmlreader = new System.Xml.XmlTextReader(aMemStream);
                xmlreader.XmlResolver = null;
                XmlSerializer xmlser = new XmlSerializer(typeof(DocumentMap));
                try
                {
                    aMap = (DocumentMap)xmlser.Deserialize(xmlreader);
                }
                catch (Exception)
                {
                    string ErrorString = "Error Deserializing document map {0}";
                    MessageBox.Show(string.Format(ErrorString, XMLString));
                    xmlreader.Close();
                }
                finally
                {
                    xmlreader.Close();
                }
            }
            return aMap;
        }
    }
}
