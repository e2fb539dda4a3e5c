/*
 * Reads and writes extended data on objects in the active document's database. Each data list is
 * grouped by application-name entries (code 1001). The readers walk the list with a flag that
 * turns on at the requested name and off at any other name, so they only see values in that
 * application's group. Writers pass their list through RegisterApps, which adds any missing name
 * to the regapp table, before assigning XData. Most methods open their own locked transaction on
 * the active document; overloads that take a Transaction work inside the caller's transaction and
 * leave committing to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX.AutodeskUtility
{
    /// <summary>
    /// Holds only static helpers; with no access modifier the class is internal to its assembly.
    /// </summary>
    class XData
    {
        /// <summary>
        /// Group codes used to tag entries: 1001 marks an application name, 1000 a string, 1070 a
        /// 16-bit integer, 1071 a 32-bit integer and 1040 a real.
        /// </summary>
        public static int CODE_APPNAME = 1001;
        public static int CODE_STRING = 1000;
        public static int CODE_INT = 1070;
        public static int CODE_LONG = 1071;
        public static int CODE_REAL = 1040;

        /// <summary>
        /// Adds a regapp record only when the name is missing. The table is opened for read and
        /// upgraded only in that case, so repeat calls leave the table untouched.
        /// </summary>
        static void AddRegAppTableRecord(string regAppName)
        {
            // The locked transaction holds a lock on the active document while the regapp table
            // changes; both are released when the using block ends.
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                RegAppTable rat = (RegAppTable)trans.GetObject(Active.Database.RegAppTableId, OpenMode.ForRead, false);
                if (!rat.Has(regAppName))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = regAppName;
                    rat.Add(ratr);
                    trans.AddNewlyCreatedDBObject(ratr, true);
                }
                trans.Commit();
            }
        }

        /// <summary> Checks Object for AppName in XData </summary>
        public static bool HasAppName(ObjectId objID, string appName)
        {
            // A null id returns false before any lock or transaction is taken.
            if (objID.IsNull)
                return false;

            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                // Opening with erased objects allowed means an erased id yields an object that the
                // next check rejects, instead of throwing.
                DBObject obj = trans.GetObject(objID, OpenMode.ForRead, true);

                if (obj.IsErased) return false;

                ResultBuffer rb = obj.XData;

                if (rb != null)
                {
                    foreach (TypedValue val in rb)
                    {
                        // Only application-name entries are compared, by exact case-sensitive
                        // match.
                        if (val.TypeCode == CODE_APPNAME && appName.Equals(val.Value.ToString()))
                        {
                            trans.Commit();
                            return true;
                        }
                    }
                }
                trans.Commit();
            }
            return false;
        }

        /// <summary> Deletes xData on selected Appname </summary>
        public static void DeleteXData(ObjectId objID, string appName)
        {
            // An empty application name does nothing.
            if (appName.Length < 1) return;

            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                try
                {
                    // The list holds only the application-name entry. Assigning it as XData
                    // removes that application's values, while entries of other applications stay
                    // on the object.
                    TypedValueList res = new TypedValueList() { new TypedValue(CODE_APPNAME, appName) };
                    DBObject obj = trans.GetObject(objID, OpenMode.ForWrite, true);
                    if (obj != null && !obj.IsErased)
                    {
                        // The name has to be in the regapp table before the assignment.
                        RegisterApps(res);
                        obj.XData = res;
                    }
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // On any failure the error is reported and the transaction aborted, so no
                    // partial change is kept.
                    ZALBENEX_Application.HandleError(ex);
                    trans.Abort();
                }
            }
        }

        /// <summary> Deletes xData on selected Appname </summary>
        public static void DeleteXData(ObjectId objID, string appName, Transaction tr)
        {
            // Works inside the caller's transaction and does not commit. Nothing happens when no
            // transaction is passed or the name is empty.
            if (appName.Length < 1 || tr == null) return;

            TypedValueList res = new TypedValueList() { new TypedValue(CODE_APPNAME, appName) };
            DBObject obj = tr.GetObject(objID, OpenMode.ForWrite, true);
            if (obj != null && !obj.IsErased)
            {
                RegisterApps(res);
                obj.XData = res;
            }
        }

        /// <summary> Writes xdata to representative 3d object </summary>
        public static void WriteXData(ObjectId objID, TypedValueList xData)
        {
            // Every write appends a ZALBENEX_OBJECT entry carrying the integer 42;
            // IsZALBENEXObject later finds this marker. The caller's list is changed in place.
            xData.AddRange(new TypedValueList() { new TypedValue(CODE_APPNAME, "ZALBENEX_OBJECT"), new TypedValue(CODE_INT, 42) });
            if (objID == ObjectId.Null || xData == null || xData.Count == 0) return;

            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                try
                {
                    DBObject obj = trans.GetObject(objID, OpenMode.ForWrite, true);
                    // Commit happens only for a live object; for an erased one the transaction is
                    // disposed without committing.
                    if (!obj.IsErased)
                    {
                        RegisterApps(xData);
                        obj.XData = xData;
                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    ZALBENEX_Application.HandleError(ex);
                    trans.Abort();
                }
            }
        }

        /// <summary> Deletes xData on all Appnames containing subString </summary>
        public static void DeleteXDataContaining(ObjectId objID, string subString)
        {
            // Returns early when no document is active, the substring is empty or the id is null.
            if (Active.Document == null) return;

            if (subString.Length < 1 || objID == ObjectId.Null) return;

            TypedValueList results = new TypedValueList();
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                try
                {
                    DBObject obj = trans.GetObject(objID, OpenMode.ForWrite, true);
                    if (obj == null || obj.IsErased)
                    {
                        trans.Commit();
                        return;
                    }

                    ResultBuffer rb = obj.XData;

                    if (rb != null)
                    {
                        foreach (TypedValue val in rb)
                        {
                            // Keeps only the application-name entries whose name contains
                            // subString and drops their values. Assigning that list clears those
                            // applications' data. For example, with subString "ZAL" the data under
                            // ZALBENEX_OBJECT is removed, while an application named OTHER keeps
                            // its entries.
                            if (val.TypeCode == CODE_APPNAME && val.Value.ToString().Contains(subString))
                                results.Add(val);
                        }
                        RegisterApps(results);
                        obj.XData = results;
                    }
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // Failures here are captured quietly, where the other writers report them
                    // through HandleError.
                    ZALBENEX_Application.CaptureErrorQuietly(ex);
                    trans.Abort();
                }
            }
        }

        /// <summary> reads TypedValueList xdata from object </summary>
        public static TypedValueList ReadXData(ObjectId id, string registeredApp)
        {
            // An empty list is returned when the object is erased, has no XData or the read fails.
            TypedValueList results = new TypedValueList();
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                try
                {
                    DBObject obj = trans.GetObject(id, OpenMode.ForRead, true);

                    if (obj.IsErased) return results;

                    ResultBuffer rb = obj.XData;

                    if (rb != null)
                    {
                        bool appFieldFound = false;

                        // For entries [1001 A, 1000 x, 1001 B, 1070 5, 1001 A, 1040 2.0] and
                        // registeredApp A, the result is [1001 A, 1000 x, 1001 A, 1040 2.0]. The
                        // name entries themselves are included, and every group under A is
                        // gathered.
                        foreach (TypedValue val in rb)
                        {
                            if (val.TypeCode == CODE_APPNAME)
                            {
                                if (registeredApp.Equals(val.Value.ToString()))
                                    appFieldFound = true;
                                else
                                    appFieldFound = false;
                            }
                            if (appFieldFound)
                                results.Add(val);
                        }
                    }
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    ZALBENEX_Application.HandleError(ex);
                    trans.Abort();
                }
            }
            return results;
        }

        /// <summary> Checks if object as ZALBENEX_OBJECT in its xdata fields </summary>
        public static bool IsZALBENEXObject(ObjectId id)
        {
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBObject obj = trans.GetObject(id, OpenMode.ForRead, true);

                //make sure block exists
                if (obj.IsErased)
                {
                    trans.Commit();
                    return false;
                }

                ResultBuffer rb = obj.XData;

                if (rb != null)
                {
                    // Matches any application name that contains ZALBENEX. The ZALBENEX_OBJECT
                    // marker written by WriteXData counts, as does any other name holding that
                    // text.
                    if ((from TypedValue val in rb where val.TypeCode == CODE_APPNAME select val).Any(val => (val.Value.ToString().Contains("ZALBENEX")))) {
                        trans.Commit();
                        return true;
                    }
                }
                trans.Commit();
            }
            return false;
        }

        /// <summary> Gets a string value from object xdata </summary>
        public static string ReadString(ObjectId objID, string appName)
        {
            // An empty string is returned for a null id, an erased object, or when no string lies
            // under appName.
            string ret = "";
            if (objID == ObjectId.Null) return ret;

            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBObject obj = trans.GetObject(objID, OpenMode.ForRead, true);

                //make sure block exists
                if (obj.IsErased)
                {
                    trans.Commit();
                    return ret;
                }

                ResultBuffer rb = obj.XData;

                if (rb != null)
                {
                    bool appFieldFound = false;

                    foreach (TypedValue val in rb)
                    {
                        // Comparing the boxed value with Equals is an exact string match. The
                        // first 1000 entry inside an appName group is returned at once.
                        if (val.TypeCode == CODE_APPNAME && val.Value.Equals(appName))
                            appFieldFound = true;
                        else if (val.TypeCode == CODE_APPNAME && !val.Value.Equals(appName))
                            appFieldFound = false;

                        if (appFieldFound && val.TypeCode == CODE_STRING)
                        {
                            trans.Commit();
                            return (string)val.Value;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary> Gets a string value from object xdata </summary>
        public static string ReadString(ObjectId objID, string appName, Transaction tr)
        {
            // Same search as the overload above, but run in the caller's transaction, which it
            // neither commits nor aborts.
            string ret = "";
            if (objID == ObjectId.Null) return ret;

            DBObject obj = tr.GetObject(objID, OpenMode.ForRead, true);

            //make sure block exists
            if (obj.IsErased)
                return ret;

            ResultBuffer rb = obj.XData;

            if (rb != null)
            {
                bool appFieldFound = false;

                foreach (TypedValue val in rb)
                {
                    if (val.TypeCode == CODE_APPNAME && val.Value.Equals(appName))
                        appFieldFound = true;
                    else if (val.TypeCode == CODE_APPNAME && !val.Value.Equals(appName))
                        appFieldFound = false;

                    if (appFieldFound && val.TypeCode == CODE_STRING)
                        return (string)val.Value;
                }
            }
            return ret;
        }

        /// <summary> Gets a double value from object xdata </summary>
        public static double ReadFloat(ObjectId objID, string appName)
        {
            // -99.9 is returned when the object is erased or no real value lies under appName.
            double ret = -99.9;
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBObject obj = trans.GetObject(objID, OpenMode.ForRead, true);

                //make sure block exists
                if (obj.IsErased)
                {
                    trans.Commit();
                    return ret;
                }

                ResultBuffer rb = obj.XData;

                if (rb != null)
                {
                    bool appFieldFound = false;

                    foreach (TypedValue val in rb)
                    {
                        if (val.TypeCode == CODE_APPNAME && val.Value.Equals(appName))
                            appFieldFound = true;
                        else if (val.TypeCode == CODE_APPNAME && !val.Value.Equals(appName))
                            appFieldFound = false;

                        // The first real entry found under appName is returned.
                        if (appFieldFound && val.TypeCode == CODE_REAL)
                        {
                            trans.Commit();
                            return (double)val.Value;
                        }
                    }
                }
                trans.Commit();
            }
            return ret;
        }

        /// <summary> Gets an integer from object Xdata </summary>
        public static int ReadInt(ObjectId objID, string appName)
        {
            // -99 is returned when the object is erased or no matching integer is found.
            int ret = -99;
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBObject obj = trans.GetObject(objID, OpenMode.ForRead, true);

                //make sure block exists
                if (obj.IsErased)
                {
                    trans.Commit();
                    return ret;
                }

                ResultBuffer rb = obj.XData;
                if (rb != null)
                {
                    bool appFieldFound = false;

                    foreach (TypedValue val in rb)
                    {
                        if (val.TypeCode == CODE_APPNAME && val.Value.Equals(appName))
                            appFieldFound = true;
                        else if (val.TypeCode == CODE_APPNAME && !val.Value.Equals(appName))
                            appFieldFound = false;

                        // The loop keeps going, so the last 1070 entry under appName wins. For
                        // example, [1001 A, 1070 3, 1070 7] gives 7. The value is stored as a
                        // 16-bit short, hence the unboxing cast.
                        if (appFieldFound && val.TypeCode == CODE_INT)
                            ret = (short)val.Value;
                    }
                }
                trans.Commit();
            }
            return ret;
        }

        /// <summary> Gets an integer from object Xdata </summary>
        public static int ReadInt(ObjectId objID, string appName, Transaction tr)
        {
            // Same rule as the overload above, within the caller's transaction and without
            // committing.
            int ret = -99;

            DBObject obj = tr.GetObject(objID, OpenMode.ForRead, true);

            //make sure block exists
            if (obj.IsErased)
            {
                return ret;
            }

            ResultBuffer rb = obj.XData;
            if (rb != null)
            {
                bool appFieldFound = false;

                foreach (TypedValue val in rb)
                {
                    if (val.TypeCode == CODE_APPNAME && val.Value.Equals(appName))
                        appFieldFound = true;
                    else if (val.TypeCode == CODE_APPNAME && !val.Value.Equals(appName))
                        appFieldFound = false;

                    if (appFieldFound && val.TypeCode == CODE_INT)
                        ret = (short)val.Value;
                }
            }
            return ret;
        }

        /// <summary> Gets an integer from object Xdata </summary>
        public static long ReadLong(ObjectId objID, string appName)
        {
            // Although the method returns long, the 1071 value is unboxed as a 32-bit int and
            // widened. As with ReadInt, the last matching entry wins and -99 means none was found.
            long ret = -99;
            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBObject obj = trans.GetObject(objID, OpenMode.ForRead, true);

                //make sure block exists
                if (obj.IsErased)
                {
                    trans.Commit();
                    return ret;
                }

                ResultBuffer rb = obj.XData;
                if (rb != null)
                {
                    bool appFieldFound = false;

                    foreach (TypedValue val in rb)
                    {
                        if (val.TypeCode == CODE_APPNAME && val.Value.Equals(appName))
                            appFieldFound = true;
                        else if (val.TypeCode == CODE_APPNAME && !val.Value.Equals(appName))
                            appFieldFound = false;

                        if (appFieldFound && val.TypeCode == CODE_LONG)
                            ret = (int)val.Value;
                    }
                }
                trans.Commit();
            }
            return ret;
        }

        /// <summary> Registers xData Apps to be LispHandles </summary>
        public static void RegisterApps(TypedValueList xData)
        {
            // Null or empty lists register nothing. Each application-name entry calls
            // AddRegAppTableRecord, which skips names already present, so a name repeated in the
            // list adds only one record.
            if (xData == null || xData.Count == 0) return;

            foreach (TypedValue val in xData)
            {
                if (val.TypeCode == CODE_APPNAME) AddRegAppTableRecord(val.Value.ToString());
            }
        }

        /// <summary> Returns a list all applications stored on object xdata </summary>
        public static List<string> AppList(ObjectId id)
        {
            // Names are listed in the order they appear, and a name that occurs twice in the XData
            // is listed twice.
            List<string> ret = new List<string>();

            using (LockedTransaction trans = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBObject obj = trans.GetObject(id, OpenMode.ForRead, true);

                //make sure block exists
                if (obj.IsErased)
                {
                    trans.Commit();
                    return ret;
                }

                ResultBuffer rb = obj.XData;
                if (rb != null)
                {
                    foreach (TypedValue val in rb)
                    {
                        if (val.TypeCode == CODE_APPNAME) ret.Add(val.Value.ToString());
                    }
                }
                trans.Commit();
            }
            return ret;
        }

        /// <summary> Returns a list all applications stored on object xdata </summary>
        public static List<string> AppList(ObjectId id, Transaction tr)
        {
            // Same listing as the overload above, inside the caller's transaction, which is left
            // uncommitted.
            List<string> ret = new List<string>();

            DBObject obj = tr.GetObject(id, OpenMode.ForRead, true);

            //make sure block exists
            if (obj.IsErased)
                return ret;

            ResultBuffer rb = obj.XData;
            if (rb != null)
            {
                foreach (TypedValue val in rb)
                {
                    if (val.TypeCode == CODE_APPNAME) ret.Add(val.Value.ToString());
                }
            }
            return ret;
        }
    }
}
