/*
 * Exercises DocumentMap without a database: the XML round trip of every field kind, inserting,
 * finding and deleting fields, the filtered views, inserting another map from its companion XML,
 * and Clone and display text. Each test builds its own map, so no state is shared between tests.
 * The inheritance these tests compile against is fixed: UserInputField and InternalField are
 * JumpPointFields, and HybridField is a DataField.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using FieldsHelper;
using SerializationTools;
using Xunit;

namespace FieldsHelper.Tests
{
    /// <summary>
    /// Jobs 9 to 13: editing, viewing, storing and inserting document maps, and copying fields.
    /// </summary>
    public class DocumentMapTests
    {
        [Fact]
        public void SerializeThenDeserializeKeepsEachField()
        {
            DocumentMap map = new DocumentMap { DWCName = "Chest" };
            // The Id that FieldInsert returns is used as the next field's ParentID, so the round
            // trip must also keep the link between parent and child.
            string parentId = map.FieldInsert(new UserInputField { Name = "Input", Approved = true }, true);
            map.FieldInsert(new JumpPointField { Name = "Jump", ParentID = parentId, Handled = true }, true);
            map.FieldInsert(new InternalField { Name = "Internal", Editable = true, ReportText = "text" }, true);
            map.FieldInsert(new HybridField { Name = "Hybrid" }, true);
            map.FieldInsert(new DataField
            {
                Name = "Heart",
                DataWindow = "Cardio",
                XPathExpression = "/Heart/Size",
                rowMapping = new SerializableDictionary<decimal, string> { { 1m, "one" }, { 2.5m, "two" } }
            }, true);

            DocumentMap copy = DocumentMap.Deserialize(map.Serialize());

            Assert.Equal("Chest", copy.DWCName);
            // Comparing the runtime types shows that Deserialize rebuilds each field as its own
            // subclass, not as a plain Field.
            Assert.Equal(map.Fields.Select(f => f.GetType()), copy.Fields.Select(f => f.GetType()));
            Assert.Equal(map.Fields.Select(f => f.Id + "|" + f.ParentID + "|" + f.Name + "|" + f.ReportText),
                copy.Fields.Select(f => f.Id + "|" + f.ParentID + "|" + f.Name + "|" + f.ReportText));
            Assert.True(((UserInputField)copy.Fields[0]).Approved);
            Assert.True(((JumpPointField)copy.Fields[1]).Handled);
            Assert.True(((InternalField)copy.Fields[2]).Editable);
            DataField data = (DataField)copy.Fields[4];
            Assert.Equal("Cardio", data.DataWindow);
            Assert.Equal("/Heart/Size", data.XPathExpression);
            // The rowMapping keys are decimals, and 2.5 among them, so they must survive the XML
            // without being rounded.
            Assert.Equal(new Dictionary<decimal, string> { { 1m, "one" }, { 2.5m, "two" } }, data.rowMapping);
        }

        [Fact]
        public void FieldsAreInsertedFoundAndDeleted()
        {
            DocumentMap map = new DocumentMap();
            JumpPointField root = new JumpPointField { Name = "Root" };
            string rootId = map.FieldInsert(root, true);
            UserInputField child = new UserInputField { Name = "Child", ParentID = rootId, Id = "C" };
            // Inserted with false, the given Id "C" is expected to come back as "C1", and that
            // returned value is the one used as the grandchild's parent.
            string childId = map.FieldInsert(child, false);
            DataField grandchild = new DataField { Name = "Grandchild", ParentID = childId };
            map.FieldInsert(grandchild, true);
            InternalField secondChild = new InternalField { Name = "Child", ParentID = rootId };
            map.FieldInsert(secondChild, true);

            Assert.StartsWith("0", rootId);
            Assert.EndsWith("F", rootId);
            Assert.Equal("C1", childId);
            // A type filter of JumpPointField still finds the UserInputField, so the filter must
            // accept subclasses. DataField is not an ancestor, so it gives null.
            Assert.Same(child, map.GetFieldById(childId, typeof(JumpPointField)));
            Assert.Same(child, map.GetFieldById(childId));
            Assert.Null(map.GetFieldById(childId, typeof(DataField)));
            // Both fields named "Child" are expected, in insertion order, although their types
            // differ.
            Assert.Equal(new Field[] { child, secondChild }, map.GetFieldByName("Child"));
            Assert.Equal(new Field[] { secondChild }, map.GetFieldsByName("Child", typeof(InternalField)));
            // The grandchild appears between the two children, so GetChildFields returns all
            // descendants in list order, not only the direct children.
            Assert.Equal(new Field[] { child, grandchild, secondChild }, map.GetChildFields(root));

            // Only the descendants are removed, and the root itself stays.
            map.DeleteChildFields(root);
            Assert.Equal(new Field[] { root }, map.Fields);
            // A new object that carries only the root's Id is enough to delete it, so DeleteField
            // must match by Id and not by reference.
            map.DeleteField(new JumpPointField { Id = rootId });
            Assert.Empty(map.Fields);

            map.FieldInsert(new JumpPointField(), true);
            map.FieldInsert(child, true);
            map.FieldInsert(secondChild, true);
            // The first field, a JumpPointField with no properties set, is expected to be dropped.
            // The two named fields stay, even though their parent was deleted earlier.
            map.FinalizeMap();
            Assert.Equal(new Field[] { child, secondChild }, map.Fields);

            map.mSelectionStart = 5;
            // Reset must clear both the fields and the selection start.
            map.Reset();
            Assert.Empty(map.Fields);
            Assert.Equal(0, map.mSelectionStart);
        }

        [Fact]
        public void ViewsSelectTheirKindsOfField()
        {
            JumpPointField jump = new JumpPointField();
            UserInputField input = new UserInputField();
            UserInputField approved = new UserInputField { Approved = true };
            InternalField editable = new InternalField { Editable = true };
            InternalField fixedText = new InternalField();
            DataField data = new DataField();
            HybridField hybrid = new HybridField();
            DocumentMap map = new DocumentMap();
            foreach (Field aField in new Field[] { jump, input, approved, editable, fixedText, data, hybrid })
            {
                map.FieldInsert(aField, true);
            }

            // Approved user inputs and non-editable internal fields are left out, and so are data
            // and hybrid fields.
            Assert.Equal(new Field[] { jump, input, editable }, map.AllEditableFields);
            // The plain jump point is editable but is excluded at root level.
            Assert.Equal(new Field[] { input, editable }, map.RootLevelEditableFields);
            Assert.Equal(new JumpPointField[] { jump, input, approved, editable, fixedText }, map.JumpPoints);
            Assert.Equal(new UserInputField[] { input, approved }, map.UserInputs);
            // The hybrid field shows up among the data fields because HybridField derives from
            // DataField.
            Assert.Equal(new DataField[] { data, hybrid }, map.DataFields);
            Assert.Equal(new InternalField[] { editable, fixedText }, map.InternalFields);
        }

        [Fact]
        public void InsertDocumentMapReadsTheCompanionXml()
        {
            // A fresh random folder keeps the companion file away from other runs, and it is
            // deleted at the end.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            DocumentMap inserted = new DocumentMap();
            inserted.Fields.Add(new UserInputField { Id = "A", Name = "Outer" });
            inserted.Fields.Add(new DataField { Id = "B", ParentID = "A", Name = "Inner" });
            // The map to insert is stored as Insert.xml, next to the Insert.rtf path that is
            // passed in, so InsertDocumentMap is expected to find it by changing the extension.
            File.WriteAllText(Path.Combine(folder, "Insert.xml"), inserted.Serialize());

            DocumentMap map = new DocumentMap();
            map.FieldInsert(new JumpPointField(), true);
            List<Field> newFields = map.InsertDocumentMap("P", Path.Combine(folder, "Insert.rtf"));

            // The inserted fields get new Ids built from the old ones, "A" becoming "A1" and "B"
            // becoming "B2", and they are appended after the field already in the map.
            Assert.Equal(new[] { "A1", "B2" }, newFields.Select(f => f.Id));
            // The top field is reattached to the given parent "P", and the inner field follows its
            // parent's new Id.
            Assert.Equal(new[] { "P", "A1" }, newFields.Select(f => f.ParentID));
            Assert.Equal(newFields, map.NewFields);
            Assert.Equal(newFields, map.Fields.Skip(1));
            // OldFields keeps the Ids as they were read from the companion file.
            Assert.Equal(new[] { "A", "B" }, map.OldFields.Select(f => f.Id));
            // When no companion XML exists, the result is an empty list, not an exception.
            Assert.Empty(map.InsertDocumentMap("P", Path.Combine(folder, "None.rtf")));

            DocumentMap withoutCompanion = new DocumentMap();
            // A map that never inserted anything behaves the same and stays empty.
            Assert.Empty(withoutCompanion.InsertDocumentMap("P", Path.Combine(folder, "None.rtf")));
            Assert.Empty(withoutCompanion.Fields);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CloneCopiesDeeplyAndDisplayTextIsBracketed()
        {
            DataField original = new DataField
            {
                Name = "Heart",
                rowMapping = new SerializableDictionary<decimal, string> { { 1m, "one" } }
            };

            DataField copy = (DataField)original.Clone();
            // Changing the copy's dictionary must leave the original unchanged, which proves that
            // Clone copies rowMapping rather than sharing it.
            copy.rowMapping[1m] = "changed";

            Assert.Equal("one", original.rowMapping[1m]);
            Assert.Equal("Heart", copy.ControlName);
            // A user input's display text is wrapped in brackets, while an internal field's text
            // only gains a trailing space.
            Assert.Equal("[heart size]", new UserInputField { DisplayText = "heart size" }.DisplayTextComplete);
            Assert.Equal("normal ", new InternalField { DisplayText = "normal" }.DisplayTextComplete);
        }
    }
}
