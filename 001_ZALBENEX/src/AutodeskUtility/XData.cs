using System;
using System.Collections.Generic;
using System.Linq;
using ZALBENEX.AutoCAD_Extensions;
using Autodesk.AutoCAD.DatabaseServices;
using Exception = System.Exception;

namespace ZALBENEX.AutodeskUtility
{
	/// <summary>
	/// Reads and writes extended data grouped under registered application names. Overloads without
	/// a Transaction open and close their own locked transaction.
	/// </summary>
	class XData
	{
		/// <summary>
		/// Group codes: 1001 application name, 1000 string, 1070 16-bit integer, 1071 32-bit
		/// integer, 1040 real.
		/// </summary>
		public static int CODE_APPNAME = 1001;
		public static int CODE_STRING = 1000;
		public static int CODE_INT = 1070;
		public static int CODE_LONG = 1071;
		public static int CODE_REAL = 1040;

		/// <summary>
		/// Check whether the app is registered and add it if not
		/// </summary>
		/// <param name="regAppName"></param>
		private static void AddRegAppTableRecord(string regAppName)
		{
			// When called from a method that already holds a transaction, this one is nested, so
			// the new record is kept only if the outer transaction also commits.
			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				var regTable = (RegAppTable)doclock.GetObject(Active.Database.RegAppTableId, OpenMode.ForRead, false);
				if (!regTable.Has(regAppName))
				{
					// The table is opened for write only when a record has to be added.
					regTable.UpgradeOpen();
					var regTableRecord = new RegAppTableRecord
					{
						Name = regAppName
					};
					regTable.Add(regTableRecord);
					// Must follow Add so the transaction takes ownership of the new record.
					doclock.AddNewlyCreatedDBObject(regTableRecord, true);
				}
				doclock.Commit();
			}
		}

		/// <summary>
		/// Does obj have appName in its xdata?
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="appName"></param>
		/// <returns></returns>
		public static bool HasAppName(ObjectId objID, string appName)
		{
			if (objID.IsNull) { return false; }

			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				// Erased objects are opened too (openErased true) and rejected on the next line.
				var obj = doclock.GetObject(objID, OpenMode.ForRead, true);
				if (obj.IsErased) { return false; }
				ResultBuffer rb = obj.XData;
				if (rb != null)
				{
					foreach (TypedValue tv in rb)
					{
						// Exact, case-sensitive match against any application name in the xdata,
						// not only the first.
						if (tv.TypeCode == CODE_APPNAME && appName.Equals(tv.Value.ToString()))
						{
							doclock.Commit();
							return true;
						}
					}
				}
				doclock.Commit();
			}
			return false;
		}

		/// <summary>
		/// Delete XData of type AppName, Database level transaction
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="appName"></param>
		public static void DeleteXData(ObjectId objID, string appName)
		{
			// An empty name returns before any transaction opens.
			if (appName.Length < 1) { return; }
			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				try
				{
					// An application name with no values after it removes that application's
					// xdata. Other applications keep theirs.
					TypedValueList tvl = new TypedValueList(new[] { new TypedValue(CODE_APPNAME, appName) });
					var obj = doclock.GetObject(objID, OpenMode.ForWrite, true);
					if (obj != null && !obj.IsErased)
					{
						// The name has to be in the RegApp table before the assignment.
						RegisterApps(tvl);
						obj.XData = tvl;
					}
					doclock.Commit();
				}
				catch (Exception ex)
				{
					ZALBENEX_Application.HandleError(ex);
					doclock.Abort();
				}
			}
		}

		/// <summary>
		/// Delete XData of type AppName using the supplied Transaction
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="appName"></param>
		/// <param name="tr"></param>
		public static void DeleteXData(ObjectId objID, string appName, Transaction tr)
		{
			// Uses the caller's transaction and neither commits nor aborts it.
			if (appName.Length < 1 || tr == null) { return; }
			TypedValueList myTypeValues = new TypedValueList(new[] { new TypedValue(CODE_APPNAME, appName) });
			var obj = tr.GetObject(objID, OpenMode.ForWrite, true);
			if (obj != null && !obj.IsErased && myTypeValues != null)
			{
				RegisterApps(myTypeValues);
				obj.XData = myTypeValues;
			}
		}

		/// <summary>
		/// Write XData, db transaction
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="xData"></param>
		public static void WriteXData(ObjectId objID, TypedValueList xData)
		{
			// Appends a marker to the caller's list. For example [1001 "APP", 1000 "x"] becomes
			// [1001 "APP", 1000 "x", 1001 "ZALBENEX_OBJECT", 1070 42]. This marker is what
			// IsZALBENEXObject finds.
			xData?.AddRange(new TypedValueList()
			{
				new TypedValue(CODE_APPNAME, "ZALBENEX_OBJECT"),
				new TypedValue(CODE_INT, 42)
			});
			if (objID == ObjectId.Null || xData == null || xData.Count == 0) return;

			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				try
				{
					var obj = doclock.GetObject(objID, OpenMode.ForWrite, true);
					if (!obj.IsErased)
					{
						RegisterApps(xData);
						// Replaces the data of each application named in xData. Applications not
						// named keep their data.
						obj.XData = xData;
						// Only committed for a live object. An erased one leaves the transaction
						// to be discarded on disposal.
						doclock.Commit();
					}
				}
				catch (Exception ex)
				{
					ZALBENEX_Application.HandleError(ex);
					doclock.Abort();
				}
			}
		}

		/// <summary>
		/// Delete all XData that contains <paramref name="subString"/> in the value, useful for deleting APP TAG and GROUP TAG xdata
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="subString"></param>
		public static void DeleteXDataContaining(ObjectId objID, string subString)
		{
			if (Active.Document == null) { return; }
			if (subString.Length < 1 || objID == ObjectId.Null) return;
			TypedValueList tvl = new TypedValueList();
			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				try
				{
					var obj = doclock.GetObject(objID, OpenMode.ForWrite, true);
					if (obj == null || obj.IsErased)
					{ doclock.Commit(); return; }
					ResultBuffer rb = obj.XData;
					if (rb != null)
					{
						foreach (TypedValue tv in rb)
						{
							// Only the name entries are kept. Assigning bare names clears those
							// applications, so "TAG" against "APP_TAG", "GROUP_TAG" and "OTHER"
							// clears the first two and keeps "OTHER".
							if (tv.TypeCode == CODE_APPNAME && tv.Value.ToString().Contains(subString))
							{
								tvl.Add(tv);
							}
						}
						RegisterApps(tvl);
						obj.XData = tvl;
					}
					doclock.Commit();
				}
				catch (Exception ex)
				{
					ZALBENEX_Application.CaptureErrorQuietly(ex);
					doclock.Abort();
				}
			}
		}

		/// <summary>
		/// Read XData, db transaction. Returns empty TypedValueList if no xdata or error
		/// </summary>
		/// <param name="id"></param>
		/// <param name="registeredApp"></param>
		/// <returns></returns>
		public static TypedValueList ReadXData(ObjectId id, string registeredApp)
		{
			TypedValueList tvl = new TypedValueList();
			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				try
				{
					var obj = doclock.GetObject(id, OpenMode.ForRead, true);
					if (obj.IsErased) { return tvl; }
					ResultBuffer rb = obj.XData;
					if (rb != null)
					{
						bool keep = false;
						foreach (TypedValue tv in rb)
						{
							// Each 1001 entry switches collection on or off. The result holds the
							// matching name followed by its values, up to the next name.
							if (tv.TypeCode == CODE_APPNAME)
							{
								if (registeredApp.Equals(tv.Value.ToString()))
								{ keep = true; }
								else { keep = false; }
							}
							if (keep)
							{
								tvl.Add(tv);
							}
						}
					}
					doclock.Commit();
				}
				catch (Exception ex)
				{
					ZALBENEX_Application.HandleError(ex);
					doclock.Abort();
				}
			}
			return tvl;
		}

		/// <summary>
		/// Return true if object id contains ZALBENEX xdata
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static bool IsZALBENEXObject(ObjectId id)
		{
			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				var obj = doclock.GetObject(id, OpenMode.ForRead, true);
				if (obj.IsErased)
				{
					doclock.Commit();
					return false;
				}
				ResultBuffer rb = obj.XData;
				if (rb != null)
				{
					IEnumerable<TypedValue> items = from val in rb.Cast<TypedValue>()
							where val.TypeCode == CODE_APPNAME
							where val.Value.ToString().Contains("ZALBENEX")
							select val;

					if (items.Any())
					{
						doclock.Commit();
						return true;
					}
				}
				doclock.Commit();
			}
			return false;
		}

		/// <summary>
		/// Return first string found in XData with correct AppName, db transaction
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="appName"></param>
		/// <returns></returns>
		public static string ReadString(ObjectId objID, string appName)
		{
			string rString = "";
			if (objID == ObjectId.Null)
			{ return rString; }

			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				var obj = doclock.GetObject(objID, OpenMode.ForRead, true);
				if (obj.IsErased)
				{
					doclock.Commit();
					return rString;
				}
				ResultBuffer rb = obj.XData;
				if (rb != null)
				{
					bool keep = false;
					foreach (TypedValue tv in rb)
					{
						// Returns the first 1000 value under appName. An empty string means null
						// id, erased object or no such value.
						if (tv.TypeCode == CODE_APPNAME && tv.Value.Equals(appName))
						{ keep = true; }
						else if (tv.TypeCode == CODE_APPNAME && !tv.Value.Equals(appName))
						{ keep = false; }
						if (keep && tv.TypeCode == CODE_STRING)
						{
							doclock.Commit();
							return (string)tv.Value;
						}
					}
				}
			}
			return rString;
		}

		/// <summary>
		/// Return string with same Tr as supplied, don't need to commit, no need to abort, need (out db)string
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="appName"></param>
		/// <param name="tr"></param>
		/// <returns></returns>
		public static string ReadString(ObjectId objID, string appName, Transaction tr)
		{
			// Uses the caller's transaction and neither commits nor aborts it.
			string rString = "";
			if (objID == ObjectId.Null)
			{ return rString; }
			DBObject obj = tr.GetObject(objID, OpenMode.ForRead, true);
			if (obj.IsErased) { return rString; }
			ResultBuffer rb = obj.XData;
			if (rb != null)
			{
				bool keep = false;
				foreach (TypedValue tv in rb)
				{
					if (tv.TypeCode == CODE_APPNAME && tv.Value.Equals(appName))
					{ keep = true; }
					else if (tv.TypeCode == CODE_APPNAME && !tv.Value.Equals(appName))
					{ keep = false; }
					if (keep && tv.TypeCode == CODE_STRING)
					{
						return (string)tv.Value;
					}
				}
			}
			return rString;
		}

		/// <summary>
		/// Return double with same AppName as supplied, db transaction
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="appName"></param>
		/// <returns></returns>
		public static double ReadFloat(ObjectId objID, string appName)
		{
			// Returned when the object is erased or holds no 1040 value under appName.
			double rValue = -99.9;
			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				DBObject obj = doclock.GetObject(objID, OpenMode.ForRead, true);
				if (obj.IsErased)
				{
					doclock.Commit();
					return rValue;
				}
				ResultBuffer rb = obj.XData;
				if (rb != null)
				{
					bool keep = false;
					foreach (TypedValue tv in rb)
					{
						if (tv.TypeCode == CODE_APPNAME && tv.Value.Equals(appName))
						{ keep = true; }
						else if (tv.TypeCode == CODE_APPNAME && !tv.Value.Equals(appName))
						{ keep = false; }
						if (keep && tv.TypeCode == CODE_REAL)
						{
							doclock.Commit();
							return (double)tv.Value;
						}
					}
				}
				doclock.Commit();
			}
			return rValue;
		}

		/// <summary>
		/// Return int with same AppName as supplied, db transaction
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="appName"></param>
		/// <returns></returns>
		public static int ReadInt(ObjectId objID, string appName)
		{
			int rValue = -99;
			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				DBObject obj = doclock.GetObject(objID, OpenMode.ForRead, true);
				if (obj.IsErased)
				{
					doclock.Commit();
					return rValue;
				}
				ResultBuffer rb = obj.XData;
				if (rb != null)
				{
					bool keep = false;
					foreach (TypedValue tv in rb)
					{
						if (tv.TypeCode == CODE_APPNAME && tv.Value.Equals(appName))
						{ keep = true; }
						else if (tv.TypeCode == CODE_APPNAME && !tv.Value.Equals(appName))
						{ keep = false; }
						// The loop does not stop here, so the last matching 1070 value wins.
						if (keep && tv.TypeCode == CODE_INT)
						{
							// A 1070 value is boxed as short, so it has to be unboxed as short
							// before widening. A direct (int) cast throws InvalidCastException.
							rValue = (short)tv.Value;
						}
					}
				}
				doclock.Commit();
			}
			return rValue;
		}

		/// <summary>
		/// Return int with same AppName as supplied, no need to commit, no need to abort, need (out db)string
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="appName"></param>
		/// <param name="tr"></param>
		/// <returns></returns>
		public static int ReadInt(ObjectId objID, string appName, Transaction tr)
		{
			int rValue = -99;
			DBObject obj = tr.GetObject(objID, OpenMode.ForRead, true);
			if (obj.IsErased)
			{
				return rValue;
			}
			ResultBuffer rb = obj.XData;
			if (rb != null)
			{
				bool keep = false;
				foreach (TypedValue tv in rb)
				{
					if (tv.TypeCode == CODE_APPNAME && tv.Value.Equals(appName))
					{ keep = true; }
					else if (tv.TypeCode == CODE_APPNAME && !tv.Value.Equals(appName))
					{ keep = false; }
					if (keep && tv.TypeCode == CODE_INT)
					{
						rValue = (short)tv.Value;
					}
				}
			}
			return rValue;
		}

		/// <summary>
		/// Return long with same AppName as supplied, db transaction
		/// </summary>
		/// <param name="objID"></param>
		/// <param name="appName"></param>
		/// <returns></returns>
		public static long ReadLong(ObjectId objID, string appName)
		{
			// Returned when the object is erased or holds no 1071 value under appName.
			long rValue = -99;
			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				DBObject obj = doclock.GetObject(objID, OpenMode.ForRead, true);
				if (obj.IsErased)
				{
					doclock.Commit();
					return rValue;
				}
				ResultBuffer rb = obj.XData;
				if (rb != null)
				{
					bool keep = false;
					foreach (TypedValue tv in rb)
					{
						if (tv.TypeCode == CODE_APPNAME && tv.Value.Equals(appName))
						{ keep = true; }
						else if (tv.TypeCode == CODE_APPNAME && !tv.Value.Equals(appName))
						{ keep = false; }
						if (keep && tv.TypeCode == CODE_LONG)
						{
							// A 1071 value is boxed as a 32-bit int and widened to long. The last
							// match wins.
							rValue = (int)tv.Value;
						}
					}
				}
				doclock.Commit();
			}
			return rValue;
		}

		/// <summary>
		/// Add appNames, string code 1001, to RegApp table if they don't exist already
		/// </summary>
		/// <param name="xData"></param>
		public static void RegisterApps(TypedValueList xData)
		{
			if (xData == null || xData.Count == 0) return;
			foreach (TypedValue tv in xData)
			{
				// Each name runs its own transaction. A name already in the table is skipped, so
				// repeated names add one record.
				if (tv.TypeCode == CODE_APPNAME)
				{
					AddRegAppTableRecord(tv.Value.ToString());
				}
			}
		}

		/// <summary>
		/// Get a list of all xDAta Appnames of entity with id
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static List<string> AppList(ObjectId id)
		{
			List<string> strings = new List<string>();
			using (var doclock = Active.Document.TransactionManager.StartLockedTransaction())
			{
				var obj = doclock.GetObject(id, OpenMode.ForRead, true);
				if (obj.IsErased)
				{
					doclock.Commit();
					return strings;
				}
				ResultBuffer rb = obj.XData;
				if (rb != null)
				{
					foreach (TypedValue tv in rb)
					{
						// Names are returned in xdata order. Values are left out.
						if (tv.TypeCode == CODE_APPNAME)
						{
							strings.Add(tv.Value.ToString());
						}
					}
				}
				doclock.Commit();
			}
			return strings;
		}

		/// <summary>
		/// Get all xData Appnames of Entity that was already transacted
		/// </summary>
		/// <param name="id"></param>
		/// <param name="tr"></param>
		/// <returns></returns>
		public static List<string> AppList(ObjectId id, Transaction tr)
		{
			List<string> strings = new List<string>();
			// Uses the caller's transaction. An erased object gives an empty list.
			DBObject obj = tr.GetObject(id, OpenMode.ForRead, true);
			if (obj.IsErased)
			{
				return strings;
			}
			ResultBuffer rb = obj.XData;
			if (rb != null)
			{
				foreach (TypedValue tv in rb)
				{
					if (tv.TypeCode == CODE_APPNAME)
					{
						strings.Add(tv.Value.ToString());
					}
				}
			}
			return strings;
		}
	}
}
