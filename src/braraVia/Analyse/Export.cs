/*
 * Writes drawing analysis results into DBF table files. CreateDatabase copies an empty template
 * table from the product database directory to the target path and opens it through DBServer.
 * ExportToDbf and the List<ScObj> overload of ReportSummaryDatabase then mark any existing records
 * deleted, append one record per item, close the table and destroy the DBServer instance. The
 * other ReportSummaryDatabase overloads chain down to it: object ids are tallied into ScCodes by
 * ReportSummary, the codes become ScObj items, and those become records. ExportOverlapTable builds
 * records from overlap results that carry handles. Export methods delete an existing target and
 * return null when given no data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using braraVia.StadtCAD;
using braraVia.Common;
using braraVia.AutoCAD;

namespace braraVia.Analyse
{
	public static class Export
	{
		/// <summary>
		/// Returns an open DBServer table, or null after a message box on any failure. Callers must
		/// check for null and close the table themselves.
		/// </summary>
		public static object CreateDatabase(string strTable, string strDestFile)
		{
			object objDB = null;
			string strPath = "";
			// A null target falls back to the current drawing file, which then always takes the
			// non-DBF branch below.
			if (strDestFile==null) strDestFile = Docs.CurrentFile;
			if (Path.GetExtension(strDestFile).ToUpper()==".DBF")
			{
				FileInfo objFI = new FileInfo(strDestFile);
				strPath=objFI.Directory.FullName;
				if (strPath=="") return null;
				if (objFI.Name=="") return null;
			}
			else
			{
				// Any other extension is replaced, so the table sits next to the source file under
				// the same base name.
				strDestFile = braraVia.Common.FileSystem.FileNameReplaceExtension(strDestFile,".dbf");
				strPath = Path.GetDirectoryName(Path.GetFullPath(strDestFile));
			}
			// The old file is removed first so a locked or read-only file is reported here, before
			// any copy is tried.
			if (File.Exists(strDestFile))
			{
				try
				{
					File.Delete(strDestFile);
				}
				catch
				{
					MsgBox.ShowError("Ich kann die Tabelle " + strDestFile + " nicht überschreiben, "+ScProduct.ScUserName+"!\n"+
									"Bitte stellen Sie sicher, dass Sie im Zielverzeichnis "+strPath+" Schreibrechte besitzen.\n"+
									"Sollte diese Datei vorhanden sein, stellen Sie bitte sicher, dass diese Datei nicht in Benutzung ist "+
									"und versuchen Sie den Vorgang erneut!","");
					return null;
				}
			}
			// The template is looked up by plain concatenation, e.g. strTable "OVL" gives
			// ScProductDb + "OVL.dbf", so ScProductDb must already end with a separator.
			string strFile = ScProduct.ScProductDb+strTable+".dbf";
			if (File.Exists(strFile))
			{
				if (!Directory.Exists(strPath))
				{
					try
					{
						// The directory is new and the destination was just deleted, so a copy
						// without overwrite is enough here.
						Directory.CreateDirectory(strPath);
						File.Copy(strFile,strDestFile);
					}
					catch
					{
						MsgBox.ShowError("Ich konnte die Tabelle " + strDestFile + " nicht erstellen, "+ScProduct.ScUserName+"!\n"+
										"Bitte stellen Sie sicher, dass Sie im Zielverzeichnis "+strPath+" Schreibrechte besitzen.\n"+
										"Sollte diese Datei vorhanden sein, stellen Sie bitte sicher, dass diese Datei nicht in Benutzung ist "+
										"und versuchen Sie den Vorgang erneut!","");
						return null;
					}
				}
				else
				{
					try
					{
						File.Copy(strFile,strDestFile,true);
					}
					catch
					{
						MsgBox.ShowError("Ich konnte die Tabelle " + strDestFile + " nicht erstellen, "+ScProduct.ScUserName+"!\n"+
										"Bitte stellen Sie sicher, dass Sie im Zielverzeichnis "+strPath+" Schreibrechte besitzen.\n"+
										"Sollte diese Datei vorhanden sein, stellen Sie bitte sicher, dass diese Datei nicht in Benutzung ist "+
										"und versuchen Sie den Vorgang erneut!","");
						return null;
					}
				}
				if (File.Exists(strDestFile))
				{
					try
					{
						// If CreateInstance returns false, objDB stays null and no message is
						// shown.
						if (DBServer.CreateInstance())
							if ((objDB = DBServer.OpenDb(strDestFile))==null)
								MsgBox.ShowError("Ich konnte die Tabelle "+strDestFile+" nicht öffnen, "+ScProduct.ScUserName+"!\n"+
										"Bitte stellen Sie sicher, dass Sie im Zielverzeichnis "+strPath+" Schreibrechte besitzen.\n"+
										"Sollte diese Datei vorhanden sein, stellen Sie bitte sicher, dass diese Datei nicht in Benutzung ist "+
										"und versuchen Sie den Vorgang erneut!","");
					}
					catch(System.Exception err)
					{
						// Exceptions from opening are passed to DBServer.Error, and objDB stays
						// null.
						DBServer.Error(err);
					}
				}
				else
					MsgBox.ShowError("Ich konnte die Tabelle " + strDestFile + " nicht erstellen, "+ScProduct.ScUserName+"!\n"+
										"Bitte stellen Sie sicher, dass Sie im Zielverzeichnis "+strPath+" Schreibrechte besitzen.\n"+
										"Sollte diese Datei vorhanden sein, stellen Sie bitte sicher, dass diese Datei nicht in Benutzung ist "+
										"und versuchen Sie den Vorgang erneut!","");
			}
			else
			    MsgBox.ShowError("Ich kann eine wichtige Datenbank im DBK-Verzeichnis nicht finden, "+ScProduct.ScUserName+"!\n"+
			                     "Bitte installieren Sie "+Properties.Version.Name+" erneut!","");
			return objDB;
		}

		/// <summary>
		/// Returns the written file name, or null when lstData is empty. strExtension is placed
		/// before ".dbf" only when the target does not already end in .dbf.
		/// </summary>
		public static string ExportToDbf(string strDestFile, string strTable, DataRecords lstData, string strExtension = "")
		{
			if (strDestFile==null || strDestFile=="") strDestFile = Docs.CurrentFile;
			if (Path.GetExtension(strDestFile).ToUpper()!=".DBF") strDestFile = braraVia.Common.FileSystem.FileNameReplaceExtension(strDestFile,strExtension + ".dbf");
			if (lstData.Count>0)
			{
				object objDB=CreateDatabase(strTable ,strDestFile);
				if (objDB!=null)
				{
					// zuerst alle vorhandenen Datensätze löschen
					if (DBServer.Count(objDB)>0) 
						while (DBServer.NotEOF(objDB))
						{
							DBServer.Delete(objDB);
							DBServer.Skip(objDB);
						}
					ProgressMeter objProgress = new ProgressMeter();
					objProgress.Start("Ich exportiere " + lstData.Count + " Datensätze in die Datenbank: ");
					objProgress.SetLimit(lstData.Count);
					// dann alle Datensätze anhängen
					foreach (DataRecord objRecord in lstData)
					{
						objProgress.MeterProgress();
						DBServer.Append(objDB,objRecord);
					}
					// Close comes before DestroyInstance, which releases the server created in
					// CreateDatabase.
					DBServer.Close(objDB);
					DBServer.DestroyInstance();
					objProgress.Stop();
					objProgress.Dispose();
				}
			}
			else
			{
				// With no data, a stale table from an earlier run is removed. Delete errors are
				// ignored.
				if (File.Exists(strDestFile))
				{
					try
					{
						File.Delete(strDestFile);
					}
					catch
					{
					}
				}
				strDestFile=null;
			}
			return strDestFile;
		}

		/// <summary>
		/// Builds one ScCode per distinct Comb value. The first object with a given Comb is stored,
		/// and each later one calls Increase on that stored entry. Objects without a code are
		/// skipped. For example, Combs A, B, A give [A increased once, B]. The result is sorted by
		/// Comb.
		/// </summary>
		public static ScCodes ReportSummary(ObjectId[] arrObjects)
		{
			ScCodes lstCodes = new ScCodes();
			ProgressMeter objProgress = new ProgressMeter();
			objProgress.Start("Ich analysiere "+arrObjects.Length+" "+Properties.Version.Name+"-Objekte: ");
			objProgress.SetLimit(arrObjects.Length);
			foreach(ObjectId objId in arrObjects)
			{
				objProgress.MeterProgress();
				ScCode objCode = ScObj.GetScCode(objId);
				ScCode objUsed = objCode!=null ? lstCodes.Find(objCode.Comb) : null;
				if (objUsed!=null) objUsed.Increase();
				else if (objCode!=null) lstCodes.Add(objCode);
			}
			objProgress.Stop();
			objProgress.Dispose();
			lstCodes.Sort(delegate(ScCode Obj1, ScCode Obj2) {return Common.Convert.CompareTo(Obj1.Comb,Obj2.Comb,false);});
			return lstCodes;
		}

		public static ScCodes ReportSummary()
		{
			ScCodes lstCodes = new ScCodes();
			// Selects every object in the drawing that matches Filter.AllScObj. On cancel or an
			// empty selection the returned list is empty, not null.
			PromptSelectionResult objSSPrompt=Docs.CurrentEd.SelectAll(new SelectionFilter(Filter.AllScObj));
			if (objSSPrompt!=null && objSSPrompt.Status==PromptStatus.OK && objSSPrompt.Value.Count>0) lstCodes= ReportSummary(objSSPrompt.Value.GetObjectIds());
			return lstCodes;
		}

		public static string ReportSummaryDatabase(string strDestFile, List<ScObj> lstObj)
		{
			if (strDestFile==null) strDestFile = Docs.CurrentFile;
			// The extension is always replaced with "_stat_ov.dbf", even when the caller passes a
			// .dbf name.
			strDestFile = braraVia.Common.FileSystem.FileNameReplaceExtension(strDestFile, "_stat_ov.dbf");
			if (lstObj!=null && lstObj.Count>0)
			{
				object objDB=CreateDatabase("statistic_overview",strDestFile);
				if (objDB!=null)
				{
					// zuerst alle vorhandenen Datensätze löschen
					if (DBServer.Count(objDB)>0) 
						while (DBServer.NotEOF(objDB))
						{
							DBServer.Delete(objDB);
							DBServer.Skip(objDB);
						}

					string strProfile;
					string strScName;

					ProgressMeter objProgress = new ProgressMeter();
					objProgress.Start("Ich exportiere " + lstObj.Count + " Datensätze in die Datenbank: ");
					objProgress.SetLimit(lstObj.Count);
					foreach (ScObj objSC in lstObj)
					{
						objProgress.MeterProgress();
						DataRecord objRecord = new DataRecord();
						// The profile is looked up by its id. When it is not installed, both name
						// columns get "unknown" texts built from the raw profile id and code.
						ObjectProfile objTmpProf = ObjectProfiles.Installed[objSC.ScData.Prof];
						if (objTmpProf!=null)
						{
							strProfile = objTmpProf.Name;
							// An installed profile with an invalid object still yields a
							// placeholder name from the code.
							if (objSC.IsValid)	strScName=objSC.Name;
							else strScName = "Unbekanntes Objekt: "+objSC.ScData.Code;
						}
						else
						{
							strProfile = "Unbekanntes Objektprofil: "+objSC.ScData.Prof;
							strScName = "Unbekanntes Objekt: "+objSC.ScData.Code;
						}
						objRecord.Add("PROF_ID",objSC.ScData.Prof);
						objRecord.Add("PROF_NAME",strProfile);
						objRecord.Add("SC_ID",objSC.ScData.Code);
						objRecord.Add("SC_NAME",strScName);
						objRecord.Add("CODE_SC7",objSC.ScData.Comb);
						// The topology is stored as an integer through GeometryTypeReader.
						objRecord.Add("TOPOL",GeometryTypeReader.ToInt(objSC.Topology));
						objRecord.Add("LEG1",objSC.Legend1);
						objRecord.Add("LEG2",objSC.Legend2);
						// NUMBOFENT holds the tally made by ReportSummary, brought over through
						// ScData.Count.
						objRecord.Add("NUMBOFENT",objSC.ScData.Count);
						DBServer.Append(objDB,objRecord);
					}
					DBServer.Close(objDB);
					DBServer.DestroyInstance();
					objProgress.Stop();
					objProgress.Dispose();
				}
			}
			else
			{
				if (File.Exists(strDestFile))
				{
					try
					{
						File.Delete(strDestFile);
					}
					catch
					{
					}
				}
				strDestFile=null;
			}
			return strDestFile;
		}

		/// <summary>
		/// Returns null for an empty code list. Otherwise it converts each ScCode to an ScObj and
		/// delegates to the List&lt;ScObj&gt; overload.
		/// </summary>
		public static string ReportSummaryDatabase(string strDestFile, ScCodes lstCodes)
		{
			string strRet = null;
			if (lstCodes.Count>0)
			{
				// ScObjData.UseList is set to false here and is not reset in this method.
				ScObjData.UseList = false;
				// AvoidDestroy is raised for the duration of the nested export. It is switched
				// back off only if it was off before, so a caller's setting is preserved.
				bool blnAvoidDestroy = DBServer.AvoidDestroy;
				if (!blnAvoidDestroy) DBServer.AvoidDestroy=true;
				List<ScObj> lstObj = new List<ScObj>();
				// ScData.Increase is called until ScData.Count reaches the code's tally, so the
				// NUMBOFENT column matches the count from ReportSummary.
				lstCodes.ForEach(delegate(ScCode oCode){ScObj oObj = new ScObj(oCode); while (oObj.ScData.Count<oCode.Count) oObj.ScData.Increase(); lstObj.Add(oObj);});
				strRet = ReportSummaryDatabase(strDestFile,lstObj);
				if (!blnAvoidDestroy) DBServer.AvoidDestroy=false;
			}
			return strRet;
		}

		public static string ReportSummaryDatabase(string strDestFile, ObjectId[] arrObjects=null)
		{
			ScCodes lstCodes;
			// A null array means every matching object in the drawing is summarised.
			if (arrObjects==null)	lstCodes = ReportSummary();
			else					lstCodes = ReportSummary(arrObjects);
			if (lstCodes!=null && lstCodes.Count>0)	return ReportSummaryDatabase(strDestFile,lstCodes);
			else return null;
		}

		public static string ReportSummaryDatabase(string strDestFile, DataRecords lstData)
		{
			// Uses the statistic_overview template with the "_stat_ov" suffix, which matches the
			// name the List<ScObj> overload produces for non-DBF targets.
			return ExportToDbf(strDestFile,"statistic_overview",lstData,"_stat_ov");
		}

		/// <summary>
		/// Returns true when the file is absent after the attempt. Delete errors are swallowed, so
		/// the result depends only on the final existence check.
		/// </summary>
		public static bool ExportOverlapTableDelete(string strFile = null)
		{
			if (strFile==null) strFile=ExportOverlapTableName();
			if (!File.Exists(strFile)) return true;
			
			try
			{
				File.Delete(strFile);
			}
			catch
			{}

			if (!File.Exists(strFile)) 	return true;
			return false;
		}

		public static string ExportOverlapTableName()
		{
			// Characters other than letters and digits become underscores. For example, "Plan
			// 1-A.dwg" gives "PLAN_1_A" and then "OVL_PLAN_1_A.dbf".
			string strTmpName = Path.GetFileNameWithoutExtension(Docs.CurrentFile).ToUpper();
			string strName = "";
			foreach(char chChar in strTmpName.ToCharArray())
			{
				if (char.IsLetter(chChar) || char.IsNumber(chChar))	strName+=chChar;
				else												strName+="_";
			}
			// The drawing data directory is concatenated with no separator added.
			return Projects.GetDrawingDataDir(Docs.CurrentFile)+"OVL_"+strName+".dbf";
		}

		/// <summary>
		/// Each input record needs the fields OV, O1, O2 and AREA. The reshaped records are written
		/// to the overlap table, whose name is derived from the current drawing.
		/// </summary>
		public static string ExportOverlapTable(DataRecords lstData)
		{
			if (lstData!=null && lstData.Count>0)
			{
				DataRecords lstTmpData = new DataRecords();
				ProgressMeter objProgress = new ProgressMeter();
				objProgress.Start("Ich stelle die Daten von " + lstData.Count + " Ergebnisflächen zusammen: ");
				objProgress.SetLimit(lstData.Count);
				foreach (DataRecord objData in lstData)
				{
					objProgress.MeterProgress();
					DataRecord objRecord = new DataRecord();
					string strHOvl = objData["OV"].ToString();
					string strH1 = objData["O1"].ToString();
					string strH2 = objData["O2"].ToString();
					double dblArea = System.Convert.ToDouble(objData["AREA"]);
					// If either partner handle is empty, only the area and the overlap handle are
					// written, and the area is forced negative. For example, AREA 12.5 with O2
					// empty gives -12.5.
					if (strH1=="" || strH2=="")
					{
						objRecord.Add("AREA",-1d*Math.Abs(dblArea));
						objRecord.Add("HANDLE_OVL",strHOvl);
					}
					else
					{
						// A complete pair gets a positive area, and both handles are resolved to
						// ScObj to fill the code, profile id, profile name and name columns.
						objRecord.Add("AREA",Math.Abs(dblArea));
						objRecord.Add("HANDLE_OVL",strHOvl);
						objRecord.Add("HANDLE_P1",strH1);
						objRecord.Add("HANDLE_P2",strH2);
						//Daten der ersten Hauptdatei
						ScObj objSc0 = new ScObj(braraVia.AutoCAD.Convert.HandleToObjectId(strH1));
						ScObj objSc1 = new ScObj(braraVia.AutoCAD.Convert.HandleToObjectId(strH2));
						objRecord.Add("CODE_NR_P1",objSc0.ScData.Code);
						objRecord.Add("CODE_NR_P2",objSc1.ScData.Code);
						objRecord.Add("ID_P1",objSc0.ScData.Prof);
						objRecord.Add("ID_P2",objSc1.ScData.Prof);
						objRecord.Add("PROFILE_P1",ObjectProfiles.NameOf(objSc0.ScData.Prof));
						objRecord.Add("PROFILE_P2",ObjectProfiles.NameOf(objSc1.ScData.Prof));
						objRecord.Add("TYPUS_P1",objSc0.Name);
						objRecord.Add("TYPUS_P2",objSc1.Name);
					}
					lstTmpData.Add(objRecord);
				}
				objProgress.Stop();
				objProgress.Dispose();
				// The name already ends in .dbf, so the empty suffix is never used, and the OVL
				// template defines the columns.
				return ExportToDbf(ExportOverlapTableName(),"OVL",lstTmpData,"");
			}
			else
			{
				// With no overlap data, a stale table from an earlier run is removed so it cannot
				// be mistaken for current results.
				ExportOverlapTableDelete();
				return null;
			}
		}
	}
}
