/*
 * Lists the element IDs from EventManager's three getters for a Revit document in three read-only
 * text boxes, one per tab, each ID shown with its name, packed key and category. Escape closes the
 * form. A small scene element class at the end supplies a dummy 3D object from a scene node.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace JalreBex.BelneTo.Revit
{
    public partial class DetailedHistoryForm : Form
    {
        public DetailedHistoryForm(Document document)
        {
            // Must run first, since the three text boxes are created here and FillElementList
            // writes into them.
            InitializeComponent();
            FillElementList(document, AddedtextBox, EventManager.GetAddedElements(document));
            FillElementList(document, ModifiedtextBox, EventManager.GetModifiedElements(document));
            FillElementList(document, DeletedtextBox, EventManager.GetDeletedElements(document));
        }

        /// <summary>
        /// Returning true marks Escape as handled so the base class does not process it again.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Writes one line per ID, e.g. "Wall [ElmtID=42  /  GUID=…] : Walls"; an empty list leaves
        /// the box empty.
        /// </summary>
        private void FillElementList(Document document, TextBox textBox, List<int> elementIds)
        {
            var stringBuilder = new StringBuilder();
            foreach (int id in elementIds)
            {
                var elementId = new ElementId(id);
                // Computed before the lookup so that unresolved IDs still show their packed key.
                long guid = PackedKeys.PackedKeyIndex.GetInstance().PackId(id);
                Element element = document.GetElement(elementId);
                if (element != null)
                {
                    String value = element.Name;
                    if (String.IsNullOrEmpty(value))
                    {
                        value = "   #no name";
                    }

                    if (element.Category != null)
                    {
                        stringBuilder.AppendLine(value + " [ElmtID=" + elementId + "  /  GUID=" +
                                                 guid + "] : " + element.Category.Name);
                    }
                    else
                    {
                        stringBuilder.AppendLine(value + " [ElmtID=" + elementId + "  /  GUID=" +
                                                 guid + "]");
                    }
                }
                else
                {
                    // IDs with no element in the document, such as removed ones, still get a line.
                    stringBuilder.AppendLine("#missing?? [ElmtID=" + elementId +
                                             "  /  GUID=" + guid + "]");
                }
            }
            // The text is assigned once, after all lines are built.
            textBox.Text = stringBuilder.ToString();
        }

        private void DetailedHistoryForm_Load(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components is disposed only when disposing is true.
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}

namespace SceneObjects
{
    internal class DummySceneObject : SceneExport.SceneElement
    {
        internal DummySceneObject(SceneExport.SceneExporter exporter, long guid, string name, string jsonData)
            : base(exporter, guid, name, jsonData)
        {
        }

        /// <summary>
        /// Gives this scene element its base object from the node's Create3DDummyObject.
        /// </summary>
        protected override DalnoRo.Framework.Gallelia.C3DBaseObject CreateBaseObject(DalnoRo.Framework.Gallelia.C3DSceneNode node)
        {
            return node.Create3DDummyObject();
        }
    }
}
