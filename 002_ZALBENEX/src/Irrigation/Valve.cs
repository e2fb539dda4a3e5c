/*
 * Wraps a valve block reference, taking its handle and position from the drawing and its nominal
 * size from VALVE xdata. Its definition comes from the drawing's valve table, keyed by the
 * upper-cased block name. Setting NominalSize or Closed rewrites the VALVE xdata record.
 */
using System;
using Teigha.DatabaseServices;
using ZALBENEX.AutoCAD_Extensions;
using AutodeskUtility = ZALBENEX.AutodeskUtility;
using Teigha.Geometry;

namespace ZALBENEX.Irrigation
{
    public class Valve
    {
        /// <summary>
        /// Null when the block name is not in ValveFactory.DWGValves(); Description, Blockname and
        /// Plotsize then cannot be read.
        /// </summary>
        public ValveDefinition Definition;
        public int ID { get; set; }
        public string Description { get { return Definition.Description; } }
        public string Blockname { get { return Definition.Blockname; } }
        public double Plotsize { get { return Definition.Plotsize; } }
        public string Attribute { get; }

        private string _nominalSize;
        public string NominalSize { get { return _nominalSize; } set { _nominalSize = value; WriteXData(); } }
        public ObjectId ObjID { get; }
        public string Handle { get; }
        public Point3d Position { get; }
        private bool _closed;
        public bool Closed { get { return _closed; } set { _closed = value; WriteXData(); } }

        public Valve(ObjectId id)
        {
            ObjID = id;

            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                Handle = Utililty.GetHandle(id).ToString();
                var brf = AutodeskUtility.Blocks.GetBlockRef(id, tr);
                if (brf != null)
                {
                    Position = brf.Position;
                    _nominalSize = AutodeskUtility.XData.ReadString(id, AutodeskUtility.ZALBENEX_AppName.VALVE);

                    // Upper-cases the block name so the lookup matches keys regardless of how the
                    // name is cased in the drawing.
                    if (Factories.ValveFactory.DWGValves().ContainsKey(brf.Name.ToUpper()))
                    {
                        Definition = Factories.ValveFactory.DWGValves()[brf.Name.ToUpper()];
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// The record holds only the app name and the nominal size string.
        /// </summary>
        private void WriteXData()
        {
            var xData = new ResultBuffer(
                new TypedValue(AutodeskUtility.XData.CODE_APPNAME, AutodeskUtility.ZALBENEX_AppName.VALVE),
                new TypedValue(AutodeskUtility.XData.CODE_STRING, _nominalSize));
            AutodeskUtility.XData.WriteXData(ObjID, xData);
        }
    }
}
