/*
 * Represents a valve block reference in the drawing. The constructor reads its handle, insertion
 * point and nominal size from XData inside its own locked transaction, and looks up a
 * ValveDefinition by the upper-cased block name. Setting NominalSize or Closed writes the VALVE
 * XData back to the entity at once.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Factories;

namespace ZALBENEX.Irrigation
{
    public class Valve
    {
        public Valve(ObjectId id)
        {
            ObjID = id;

            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                Handle = Utililty.GetHandle(id).ToString();
                var br = Blocks.GetBlockRef(id, tr);
                if (br != null)
                {
                    Position = br.Position;
                    // Assigns the field rather than the property, so loading the valve does not
                    // write XData back.
                    _nominalSize = XData.ReadString(id, ZALBENEX_AppName.VALVE);

                    // Definition stays null when the id isn't a block reference or the name has no
                    // match, and Description, Blockname and Plotsize dereference it.
                    if (ValveFactory.DWGValves().ContainsKey(br.Name.ToUpper()))
                        Definition = ValveFactory.DWGValves()[br.Name.ToUpper()];
                }

                tr.Commit();
            }
        }

        public ValveDefinition Definition;

        public int ID { get; set; }
        public string Description => Definition.Description;
        public string Blockname => Definition.Blockname;
        public double Plotsize => Definition.Plotsize;
        public string Attribute { get; }

        private string _nominalSize;
        public string NominalSize
        {
            get { return _nominalSize; }
            set
            {
                _nominalSize = value;
                WriteXData();
            }
        }
        private bool _closed;
        public ObjectId ObjID { get; }
        public string Handle { get; }
        public Point3d Position { get; }

        public bool Closed
        {
            get { return _closed; }
            set
            {
                _closed = value;
                WriteXData();
            }
        }

        private void WriteXData()
        {
            // The buffer holds the VALVE app name and the nominal size string.
            var rb = new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.VALVE),
                new TypedValue(XData.CODE_STRING, _nominalSize));

            XData.WriteXData(ObjID, rb);
        }
    }
}
