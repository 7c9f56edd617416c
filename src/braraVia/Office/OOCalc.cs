namespace braraVia.Office {
  using System;
  using System.Reflection;
  using Microsoft.Win32;
  using braraVia.Common;

  /// <summary>
  /// Class for utilizing OpenOffice.Org StarCalc.
  /// </summary>
  public static class OOCalc {
    /// <summary>
    /// Like the Excel fields, these keep their defaults whenever the registry lookup fails.
    /// </summary>
    private static bool _IsInitialized = false;
    private static bool _IsInstalled = false;
    private static string _Name = "Nicht installiert";
    private static double _Release = 0;
    private static string _Exec = "Nicht installiert";
    private static string _Class = "";
    private static string _ProgID = "";
    private static Type _ServiceManager = null;

    ///////////////////////////////////////////////////////////////////////////
    //                           P R I V A T E                               //
    ///////////////////////////////////////////////////////////////////////////

    private static bool Init() {
      // Follows soffice.StarCalcDocument\CurVer, then the versioned ProgID, then its CLSID and
      // protocol\StdFileEditing\server.
      RegistryKey oRoot = Registry.ClassesRoot;
      object      oRet  = null;
      string      strProgID = @"soffice.StarCalcDocument", strRelease = null, strTmp = null, strPath = null, strCLSID = null, strExec = null;
      RegistryKey oKey  = oRoot.OpenSubKey(strProgID);

      _IsInstalled = false;
      if (oKey != null) {
        RegistryKey oSub  = oKey.OpenSubKey("CurVer");
        oKey.Close();

        if (oSub != null) {
          oRet = oSub.GetValue("");
          oSub.Close();

          if (oRet != null) {
            strProgID = oRet.ToString();
            // The release is the suffix after "soffice.StarCalcDocument.". For example,
            // "soffice.StarCalcDocument.6" gives "6".
            strRelease = strProgID.Substring(@"soffice.StarCalcDocument".Length + 1);
            oKey      = oRoot.OpenSubKey(strProgID + @"\CLSID");

            if (oKey != null) {
              oRet = oKey.GetValue("");
              oKey.Close();

              if (oRet != null) {
                strCLSID = oRet.ToString();
                oKey     = oRoot.OpenSubKey(strProgID + @"\protocol\StdFileEditing\server");

                if (oKey != null) {
                  oRet = oKey.GetValue("");
                  oKey.Close();

                  if (oRet != null) {
                    strTmp = oRet.ToString().Split(new string[] { " /" }, StringSplitOptions.None)[0].Trim();
                    strPath = strTmp.Trim('"');

                    if (System.IO.File.Exists(strPath)) {
                      // scalc.exe must exist in the directory of the registered server executable.
                      // Both files must exist for installed to be set.
                      strExec =  FileSystem.DirectoryOf(strPath) + @"scalc.exe";
                      _IsInstalled = (strExec != @"") && System.IO.File.Exists(strExec);
                    }
                    else
                      _IsInstalled = false;

                    if (_IsInstalled) {
                      _Class         = strCLSID;
                      _Exec          = strExec;
                      _ProgID        = strProgID;
                      // Automation goes through the ServiceManager ProgID, not the document ProgID
                      // found above.
                      _ServiceManager= OS.GetTypeFromProgID(@"com.sun.star.ServiceManager");
                      _Release       = braraVia.Common.Convert.ToNumber(strRelease);
                      // The product name comes from the server executable's file description. An
                      // empty description falls back to a fixed name.
                      _Name          = FileSystem.FileDescription(strPath);

                      if (_Name == @"")
                        _Name = @"OpenOffice StarCalc";
                      else
                        _Name += @" StarCalc";
                    }
                  }
                }
              }
            }
          }
        }
      }

      // Set even on failure, so the registry is read once until ReInit.
      _IsInitialized = true;
      return _IsInstalled;
    }

    /// <summary>
    /// Returns boolean false on any failure. Callers detect failure by checking for a bool result
    /// instead of catching.
    /// </summary>
    private static object Invoke(object oObj, string strMember, BindingFlags nFlags, Binder oBinder, params object[] arrParams) {
      string strMsg;
      try {
        return oObj.GetType().InvokeMember(strMember, nFlags, oBinder, oObj, arrParams);
      }
      catch (TargetInvocationException eTie) {
        strMsg= eTie.InnerException.Message;
        return false;
      }
      catch (Exception e) {
        strMsg= e.Message;
        return false;
      }
    }

    /// <summary>
    /// The default URL opens a new, empty Calc document. Returns null when nothing is installed.
    /// The caller owns the returned document.
    /// </summary>
    private static object OpenDocument(string strFile = @"private:factory/scalc", System.Collections.Hashtable lstProps = null) {
      if (IsInstalled) {
        object             oRet      = null;

        if (lstProps == null)
          lstProps= new System.Collections.Hashtable();

        // Adds Hidden=false unless the caller set Hidden, so documents open visible by default. A
        // caller's hashtable gains this entry.
        if (lstProps.Count == 0 || !lstProps.ContainsKey(@"Hidden"))
          lstProps.Add(@"Hidden", false);

        if (strFile.Substring(1, 1) == @":" || strFile.Substring(1, 1) == @"\")
          strFile = @"file:///" + strFile.Replace(@"\", @"/");

        object oSman = null;

        try {
          // Reuses a running ServiceManager and creates one only if none is registered as active.
          oSman = System.Runtime.InteropServices.Marshal.GetActiveObject(@"com.sun.star.ServiceManager");
        }
        catch (Exception e) {
          string strMsg= e.Message;
        }

        if (oSman == null)
          oSman = Activator.CreateInstance(_ServiceManager);

        if (oSman != null) {
          var arrProps = new object[lstProps.Count]; int nProp = 0;

          foreach (System.Collections.DictionaryEntry ieProp in lstProps) {
            // A PropertyValue that cannot be created leaves a null slot. The index still advances,
            // so the array length stays equal to the property count.
            object oProp = Do(oSman, @"Bridge_GetStruct", @"com.sun.star.beans.PropertyValue");
            if ((oProp != null) && (oProp.GetType() != typeof(bool))) {
              Set(oProp, @"Name", ieProp.Key.ToString());
              Set(oProp, @"Value", ieProp.Value);
              arrProps[nProp] = oProp;
            }
            nProp++;
          }

          object oDesk = Do(oSman, @"createInstance", @"com.sun.star.frame.Desktop");
          if ((oDesk != null) && (oDesk.GetType() != typeof(bool))) {
            // Arguments are the URL, the target frame "_blank", search flags 0 and the load
            // properties.
            oRet = Do(oDesk, @"LoadComponentFromURL", strFile, @"_blank", 0, arrProps);
            Release(oDesk);
          }

          // Release skips the null slots left by failed property structs.
          Array.ForEach(arrProps, Release);
          arrProps = null;

          Release(oSman);
        }

        return oRet;
      }
      else
        return null;
    }

    ///////////////////////////////////////////////////////////////////////////
    //                             P U B L I C                               //
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Gets a value indicating whether OpenOffice/LibreOffice is properly
    /// installed on this device or not.
    /// </summary>
    /// <value><c>true</c> if inst; otherwise, <c>false</c>.</value>
    public static bool IsInstalled {
      get { if (!_IsInitialized) Init();  return _IsInstalled; }
    }

    /// <summary>
    /// Gets the name of the installed office product.
    /// </summary>
    /// <value>name of the installed office product.</value>
    public static string ProductName {
      get { if (!_IsInitialized) Init(); return _Name; }
    }

    /// <summary>
    /// Gets release of the installed office product.
    /// </summary>
    /// <value>release of the installed office product.</value>
    public static double ProductRelease {
      get { if (!_IsInitialized) Init(); return _Release; }
    }

    /// <summary>
    /// Gets the internal ProgID of installed office product.
    /// </summary>
    /// <value>internal ProgID of installed office product.</value>
    public static string ProgID {
      get { if (!_IsInitialized) Init(); return _ProgID; }
    }

    /// <summary>
    /// Gets the internal ProgID Class of installed office product.
    /// </summary>
    /// <value>internal ProgID class of installed office product.</value>
    public static string ProgGUID {
      get { if (!_IsInitialized) Init(); return _Class; }
    }

    /// <summary>
    /// Gets the executable of installed office product.
    /// </summary>
    /// <value>executable of installed office product.</value>
    public static string Executable {
      get { if (!_IsInitialized) Init(); return _Exec; }
    }

    /// <summary>
    /// Just a convenience method. Make sense because it is executed very often.
    /// </summary>
    /// <returns>The new or an existing sheet.</returns>
    /// <param name="oDoc">StarCalc document.</param>
    /// <param name="oSheets">Sheets object of the document if available.</param>
    /// <param name="strName">Name of sheet. Can be null.</param>
    /// <param name="doActivate">If set to <c>true</c> do activate.</param>
    public static object AddSheet(object oDoc, object oSheets = null, string strName = null, bool doActivate = false) {
      // Sheets fetched here are released here. A Sheets object passed in stays owned by the
      // caller, as does the returned sheet.
      bool doReleaseSheets = false;
      object oSheet = null;

      if (oSheets == null) {
        oSheets          = Get(oDoc, @"Sheets");
        doReleaseSheets  = true;
      }

      // With a name, an existing sheet of that name is reused rather than duplicated. Without a
      // name, the new sheet goes to index 0.
      if (strName != null)
        if ((bool)Do(oSheets, @"HasByName", strName))
          oSheet = Do(oSheets, @"GetByName", strName);
        else {
          oSheet = Do(oDoc, @"CreateInstance", @"com.sun.star.sheet.Spreadsheet");
          Do(oSheets, @"InsertByName", strName, oSheet);
        }
      else {
        oSheet = Do(oDoc, @"CreateInstance", @"com.sun.star.sheet.Spreadsheet");
        Do(oSheets, @"InsertByIndex", 0, oSheet);
      }

      if (doActivate) {
        object oControler = Get(oDoc, @"CurrentController");
        Do(oControler, @"SetActiveSheet", oSheet);
        Release(oControler);
      }

      if (doReleaseSheets)
        Release(oSheets);

      return oSheet;
    }

    /// <summary>
    /// Autofits the given columns (or just one).
    /// </summary>
    /// <param name="oSheet">sheet object</param>
    /// <param name="nStart">starting index (if set to -1 method works on current cursor)</param>
    /// <param name="nEnd">ending index from start, -1 means start == end</param>
    public static void AutoFitColumns(object oSheet, int nStart = -1, int nEnd = -1)
    {
      object oCols = Get(oSheet, @"Columns");

      // nEnd is an absolute column index, not a count, and -1 means the start column alone. For
      // example, (sheet, 2) fits column 2 and (sheet, 0, 3) fits columns 0 to 3.
      if (nEnd == -1)
        nEnd = nStart;

      // A negative start or an end below the start fits all columns at once.
      if ((nStart >= 0) && (nEnd >= nStart)) {
        for (int nCol = nStart; nCol <= nEnd; nCol++) {
          object oCol = Do(oCols, @"GetByIndex", nCol);
          Set(oCol, @"OptimalWidth", true);
          Release(oCol);
        }
      }
      else
        Set(oCols, @"OptimalWidth", true);

      Release(oCols);
    }

    /// <summary>
    /// Creates a new cell format (or finds the one already registered).
    /// </summary>
    /// <returns>The number format's key for the controller.</returns>
    /// <param name="oController">Controller.</param>
    public static int CreateNumberFormat(object oController, string strFormat) {
      // The locale of format key 0 is used for both AddNew and QueryKey, so creating a format and
      // finding an existing one use the same locale.
      object oModel   = Get(oController, @"Model");
      object oFormats = Get(oModel, @"NumberFormats");
      object oGetObj  = Do(oFormats, @"GetByKey", 0);
      object oLocale  = Get(oGetObj, @"Locale");
      object oKey     = Do(oFormats, @"AddNew", strFormat, oLocale);

      if (oKey is bool)   // already registered: AddNew fails, QueryKey gives its key
        oKey = Do(oFormats, @"QueryKey", strFormat, oLocale, false);

      int    nRetVal  = braraVia.Common.Convert.ToInt(oKey);

      Release(oLocale);
      Release(oGetObj);
      Release(oFormats);
      Release(oModel);

      return nRetVal;
    }

    /// <summary>
    /// Deletes the sheet by name or by index.
    /// </summary>
    public static void DeleteSheet(object oSheets, int nSheet) {
      Do(oSheets, @"RemoveByIndex", nSheet);
    }

    /// <summary>
    /// Deletes the sheet by name or by index.
    /// </summary>
    public static void DeleteSheet(object oSheets, string strName) {
      // Does nothing if no sheet has that name.
      if ((bool)Do(oSheets, @"HasByName", strName))
        Do(oSheets, @"RemoveByName", strName);
    }

    /// <summary>
    /// Invoke the specified method of object with parameters.
    /// </summary>
    /// <returns>The result of the method.</returns>
    /// <param name="oObj">Object.</param>
    /// <param name="strMethod">Method name.</param>
    /// <param name="arrParams">Parameter array.</param>
    public static object Do(object oObj, string strMethod, params object[] arrParams) {
      return Invoke(oObj, strMethod, BindingFlags.InvokeMethod, null, arrParams);
    }

    /// <summary>
    /// Sets the document visibility.
    /// </summary>
    /// <param name="oController">Document controller.</param>
    /// <param name="isVisible">If set to <c>true</c> document is visible.</param>
    public static void DocVisibility(object oController, bool isVisible) {
      int nVisible = (isVisible ? 1 : 0);
      object oFrame     = Do(oController, @"GetFrame");
      object oContainer = Do(oFrame, @"GetContainerWindow");
      // The visibility flag is passed as the integer 1 or 0. The controller itself is not
      // released.
      Do(oContainer, @"SetVisible", nVisible);
      Release(oContainer);
      Release(oFrame);
    }

    /// <summary>
    /// Shortcut for a hashtable containing options for text format.
    /// </summary>
    /// <returns>Hashtable with options.</returns>
    /// <param name="nSize">Font size.</param>
    /// <param name="nWeight">Font weight.</param>
    public static System.Collections.Hashtable FormatOptions(double nSize = 10, double nWeight = 100) {
      // The keys are cell property names that SetCellContent applies through SetPropertyValue. The
      // default weight is 100.
      var lstRet = new System.Collections.Hashtable();
      lstRet.Add("CharHeight", nSize);
      lstRet.Add("CharWeight", nWeight);
      return lstRet;
    }

    /// <summary>
    /// Get the object's property.
    /// </summary>
    /// <returns>property object</returns>
    /// <param name="oObj">Object.</param>
    /// <param name="strProp">Property name.</param>
    public static object Get(object oObj, string strProp, params object[] arrParams) {
      return Invoke(oObj, strProp, BindingFlags.GetProperty, null, arrParams);
    }

      /// <summary>
    /// Gets the or create a worksheet.
    /// </summary>
    /// <returns>The or create worksheet.</returns>
    /// <param name="oDoc">Open document.</param>
    public static object GetOrCreateSingleWorksheet(object oDoc, string strName = null) {
      object oSheets = Get(oDoc,    @"Sheets");
      object oRetObj = null;
      // If Count fails, Invoke returns false, which converts to 0. The document is then treated as
      // empty and a new sheet is created.
      int nCount = System.Convert.ToInt32(Get(oSheets, @"Count"));

      if (nCount == 0) {
        oRetObj = Do(oDoc,      @"CreateInstance", @"com.sun.star.sheet.Spreadsheet");

        if (strName != null)
          Do(oSheets, @"InsertByName", strName, oRetObj);
        else
          Do(oSheets, @"InsertByIndex", 0, oRetObj);
      }
      else {
        // Removes sheets from the last one down to index 1, so the remaining indexes stay valid.
        // With 3 sheets it removes index 2, then 1, and keeps 0.
        for (int nCntr = nCount; nCntr > 1; nCntr--) {
          oRetObj = Do(oSheets, @"GetByIndex", nCntr - 1);
          Do(oSheets, @"RemoveByName", Get(oRetObj, @"Name"));
          Release(oRetObj);
        }

        // The caller owns the returned sheet.
        oRetObj = Do(oSheets, @"GetByIndex", 0);

        if (strName != null)
          Set(oRetObj, @"Name", strName);
      }

      Release(oSheets);
      return oRetObj;
    }

    /// <summary>
    /// Creates a new StarCalc document.
    /// </summary>
    /// <returns>The new document object or null.</returns>
    public static object New() {
      return OpenDocument(@"private:factory/scalc");
    }

    /// <summary>
    /// Opens an existing StarCalc document.
    /// </summary>
    /// <returns>Document object on success or null.</returns>
    /// <param name="strFile">StarCalc document file.</param>
    /// <param name="lstProps">Load properties.</param>
    public static object Open(string strFile, System.Collections.Hashtable lstProps = null) {
      // A null or missing file returns null without starting the office suite.
      if ((strFile != null) && System.IO.File.Exists(strFile))
        return OpenDocument(strFile, lstProps);
      else
        return null;
    }

    /// <summary>
    /// Reinitialize OO registry infos.
    /// </summary>
    /// <returns><c>true</c> if OO is installed <c>false</c> otherwise.</returns>
    public static bool ReInit() {
      return Init();
    }

    /// <summary>
    /// Releases the given COM object if defined and a valid COM object i.e. not null.
    /// </summary>
    public static void Release(object oObj) {
      // Errors from ReleaseComObject are ignored. Non-COM values, such as the false from a failed
      // call, are skipped.
      if ((oObj != null) && System.Runtime.InteropServices.Marshal.IsComObject(oObj)) {
        try {
          System.Runtime.InteropServices.Marshal.ReleaseComObject(oObj);
        }
        catch { }
        finally {
          oObj = null;
        }
      }
    }

    /// <summary>
    /// Sets the properties of the object.
    /// </summary>
    /// <returns>The old property value.</returns>
    /// <param name="oObj">Object.</param>
    /// <param name="strProp">Property name.</param>
    /// <param name="arrParams">Property value (array).</param>
    public static object Set(object oObj, string strProp, params object[] arrParams) {
      return Invoke(oObj, strProp, BindingFlags.SetProperty, null, arrParams);
    }

    /// <summary>
    /// Set the row's/column's borders acording to the incoming list of properties.
    /// </summary>
    /// <param name="oSheet">Sheet.</param>
    /// <param name="nRow">Row (starts from 0).</param>
    /// <param name="nCol">Column (starts from 0).</param>
    /// <param name="nBorder">Border to be set.</param>
    /// <param name="nInnerWdt">Inner line width in 1/100cm.</param>
    /// <param name="nOuterWdt">Outer line width in 1/100cm.</param>
    /// <param name="nLineDist">Distance between lines in 1/100cm.</param>
    /// <param name="nColorIndex">Border color as index.</param>
    public static void SetCellBorder(object oSheet, int nRow, int nCol, int nBorder, int nInnerWdt, int nOuterWdt, int nLineDist, int nColorIndex) {
      // GetCellByPosition takes the column first, then the row. nBorder 1 is left, 2 right and 3
      // top, and any other value is bottom.
      object oObj = Do(oSheet, @"GetCellByPosition", nCol, nRow);
      object oDat;

      switch (nBorder) {
        case 1: oDat = Get(oObj, @"LeftBorder"); break;
        case 2: oDat = Get(oObj, @"RightBorder"); break;
        case 3: oDat = Get(oObj, @"TopBorder"); break;
        default: oDat = Get(oObj, @"BottomBorder"); break;
      }

      Set(oDat, @"Color",         nColorIndex);
      Set(oDat, @"InnerLineWidth",nInnerWdt);
      Set(oDat, @"OuterLineWidth",nOuterWdt);
      Set(oDat, @"LineDistance",  nLineDist);

      // The border is a struct value, so after the changes it is assigned back to the same
      // property of the cell.
      switch (nBorder) {
        case 1: Set(oObj, @"LeftBorder", oDat); break;
        case 2: Set(oObj, @"RightBorder", oDat); break;
        case 3: Set(oObj, @"TopBorder", oDat); break;
        default: Set(oObj, @"BottomBorder", oDat); break;
      }

      Release(oObj);
    }

    /// <summary>
    /// Sets the value for a spreadsheet cell.
    /// </summary>
    /// <returns>Last Cell if doRelease is false (then you must take care about the object to be released).</returns>
    /// <param name="oSheet">Sheet.</param>
    /// <param name="nRow">Row (starts from 0).</param>
    /// <param name="nCol">Column (starts from 0).</param>
    /// <param name="uValue">A double or string value to be set.</param>
    /// <param name="doRelease">If true property will be released immediatelly.</param>
    /// <param name="lstProps">Cell properties to be set.</param>
    public static object SetCellContent(object oSheet, int nRow, int nCol, object uValue, bool doRelease, System.Collections.Hashtable lstProps = null) {
      // GetCellByPosition takes the column first, then the row. uValue must not be null.
      object oCell = Do(oSheet, @"GetCellByPosition", nCol, nRow);
      var  oType = uValue.GetType();

      // Strings and unlisted types are written as text. Integer and floating types each get a
      // fixed format key before their value is set.
      if (oType == typeof(string))
        Set(oCell, @"String", uValue);
      else if ((oType == typeof(int))   || (oType == typeof(short))  ||
               (oType == typeof(byte))  || (oType == typeof(long)))
      {
        Set(oCell, @"NumberFormat", 3);
        Set(oCell, @"Value", uValue);
      }
      else if ((oType == typeof(double))|| (oType == typeof(decimal))|| (oType == typeof(float))) {
        Set(oCell, @"NumberFormat", 4);
        Set(oCell, @"Value", uValue);
      }
      else
        Set(oCell, @"String", uValue.ToString());

      if ((lstProps != null) && (lstProps.Count > 0)) {
        foreach (System.Collections.DictionaryEntry ieProp in lstProps) {
          // Each key is passed as a cell property name, e.g. CharHeight and CharWeight from
          // FormatOptions.
          Do(oCell, @"SetPropertyValue", ieProp.Key.ToString(), ieProp.Value);
        }
      }

      if (doRelease) {
        Release(oCell);
        return null;
      }
      else
        return oCell;
    }

    /// <summary>
    /// Sets the width of the column in app internal units.
    /// </summary>
    /// <param name="oCols">Columns.</param>
    /// <param name="nCol">Column index to set the width on.</param>
    /// <param name="nWidth">Width of column.</param>
    public static void SetColumnWidth(object oCols, int nCol, double nWidth) {
      object oCol = Do(oCols, @"GetByIndex", nCol);

      // A width of 0 hides the column instead of setting its width.
      if (nWidth == 0) {
        Set(oCol, @"Visible", false);
      }
      else {
        Set(oCol, @"Visible", true);
        // For example, nWidth 10 gives a width of 2950.
        Set(oCol, @"Width", 295 * nWidth);
      }

      Release(oCol);
    }

    /// <summary>
    /// Splits the specified column and/or row.
    /// </summary>
    /// <param name="oDoc">Document.</param>
    /// <param name="nCol">Column to #split.</param>
    /// <param name="nRow">Row to #split.</param>
    public static void Split(object oDoc, int nCol = 0, int nRow = 0) {
      // With the defaults 0 and 0 the split is at the origin.
      object cObj = Get(oDoc, @"CurrentController");
      Do(cObj,      @"SplitAtPosition", nCol, nRow);
      Release(cObj);
    }
  }
}
