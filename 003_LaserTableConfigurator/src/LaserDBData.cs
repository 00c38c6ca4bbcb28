using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace LaserTableConfigurator
{
    public class LaserDBData
    {
        private XDocument mLaserData;
        private XElement mFieldTypes;
        private XElement mTableDefs;
        private XElement mPages; 
        private string mFilename;

        internal List<FieldTyp> FieldTyps { get; set; } = new List<FieldTyp>();

        public LaserDBData(string filename)
        {
            mFilename = filename;
            mLaserData = XDocument.Load(mFilename);
            var elements = mLaserData.Descendants();

            mFieldTypes = elements.First(a => a.Name == "Fields");

            // DescendantNodes returns every nested node, not only direct children, so any element
            // under Fields is read as a field type. A comment or text node fails the Cast and
            // stops loading.
            foreach (var fieldElement in mFieldTypes.DescendantNodes().Cast<XElement>())
            {
                FieldTyp aFieldType = new();
                foreach (var att in fieldElement.Attributes())
                {
                    var attValue = att.Value.Trim();
                    switch (att.Name.LocalName.ToLower())
                    {
                        case "id": aFieldType.Id = uint.Parse(attValue); break;
                        case "displayname": aFieldType.DisplayName = attValue; break;
                        case "group": aFieldType.Group = attValue; break;
                        case "units": aFieldType.Units = attValue; break;
                        case "description": aFieldType.Description = attValue; break;
                        case "type": aFieldType.Type = (EFieldType)Enum.Parse(typeof(EFieldType), attValue); break;
                        case "min": aFieldType.Min = float.Parse(attValue); break;
                        case "max": aFieldType.Max = float.Parse(attValue); break;
                        case "level": aFieldType.Level = (ELevelType)Enum.Parse(typeof(ELevelType), attValue); break;
                    }
                }
                FieldTyps.Add(aFieldType);
            }

            mTableDefs = elements.First(a => a.Name == "TableDefs");
            TableDef aTableDef = null;
            var tableDefs = new List<TableDef>();
            // Elements arrive in document order, so "tabledef" sets the current definition,
            // "fields" gives it a fresh list, and each "field" is appended to that list. A Field
            // met before any TableDef or Fields throws on a null reference.
            foreach (var tableElement in mTableDefs.DescendantNodes().Cast<XElement>())
            {
                switch (tableElement.Name.LocalName.ToLower())
                {
                    case "tabledef":
                        aTableDef = new TableDef();
                        tableDefs.Add(aTableDef);
                        foreach (var att in tableElement.Attributes())
                            switch (att.Name.LocalName.ToLower())
                            {
                                case "id": aTableDef.Id = int.Parse(att.Value); break;
                                case "name": aTableDef.Name = att.Value; break;
                            }
                        break;

                    case "fields":
                        aTableDef.Fields = new List<Field>();
                        break;

                    case "field":
                        var aField = new Field();
                        foreach (var attribute in tableElement.Attributes())
                        {
                            switch (attribute.Name.LocalName.ToLower())
                            {
                                // FirstOrDefault leaves F null when no field type has this id, and
                                // Save then throws when it reads F.Id.
                                case "fieldid": aField.F = FieldTyps.FirstOrDefault(a => a.Id == int.Parse(attribute.Value)); break;
                                case "pfieldaddr": aField.PFieldAddr = int.Parse(attribute.Value); break;
                            }
                        }
                        aTableDef.Fields.Add(aField);
                        break;
                }
            }

            var aTableDataList = new List<LaserDBPage>();
            var bookSettings = new Dictionary<ESettings, string>();
            var aLaserBook = elements.FirstOrDefault(a => a.Name == "LaserDBBook");
            // Only the first Settings element anywhere under LaserDBBook is read; the break stops
            // the loop there. If no LaserDBBook element exists, aLaserBook is null and this line
            // throws.
            foreach (var aElement in aLaserBook.DescendantNodes().Cast<XElement>())
            {
                if (aElement.Name.LocalName == "Settings")
                {
                    foreach (var att in aElement.Attributes())
                        bookSettings.Add((ESettings)Enum.Parse(typeof(ESettings), att.Name.LocalName), att.Value);
                    break;
                }
            }
            // Pages is the same list object that the page loop below fills, so the book sees the
            // pages even though it is built before them.
            LaserDBBook = new LaserDBBook() { Pages = aTableDataList, PageTableDefs = tableDefs, Settings = bookSettings };

            mPages = elements.FirstOrDefault(a => a.Name == "Pages");
            // With no Pages element the book keeps an empty page list, and Save creates the
            // element under the root.
            if (mPages == null) return;

            LaserDBPage aPageData = null;
            Dictionary<ESettings, string> pageSettings = new Dictionary<ESettings, string>(), tableSetting = new Dictionary<ESettings, string>();
            // DescendantNodes walks the whole subtree in document order, so a Page is always met
            // before its Tables, Table and Settings; each child attaches to the most recent Page.
            // A text or comment node here fails the Cast to XElement.
            foreach (var pageElement in mPages?.DescendantNodes().Cast<XElement>()!)
            {
                switch (pageElement.Name.LocalName.ToLower())
                {
                    case "page":
                        aPageData = new LaserDBPage();
                        aTableDataList.Add(aPageData);
                        foreach (var att in pageElement.Attributes())
                        {
                            var attValue = att.Value.Trim();
                            switch (att.Name.LocalName.ToLower())
                            {
                                case "id": aPageData.Id = int.Parse(attValue); break;
                                case "material": aPageData.Material = attValue; break;
                                case "thickness": aPageData.Thickness = float.Parse(attValue); break;
                                case "nozzlediameter": aPageData.NozzleDiameter = attValue; break;
                                case "gas": aPageData.GasType = (EGasTypes)Enum.Parse(typeof(EGasTypes), attValue); break;
                                case "surface": aPageData.SurfaceTreatment = (ETreatment)Enum.Parse(typeof(ETreatment), attValue); break;
                                case "film": aPageData.Film = (EFilm)Enum.Parse(typeof(EFilm), attValue); break;
                                case "isstitchcutenabled": aPageData.IsStitchCutEnabled = bool.Parse(attValue); break;
                            }
                        }
                        break;

                    case "tables":
                        aPageData.Tables = new List<TableData>();
                        break;

                    case "table":
                        var aTableData = new TableData();
                        foreach (var att in pageElement.Attributes())
                        {
                            switch (att.Name.LocalName.ToLower())
                            {
                                case "tabledefid":
                                    aTableData.S = tableDefs.First(a => a.Id == int.Parse(att.Value));
                                    break;

                                case "values":
                                    // Values are split on single spaces, so double spaces or a
                                    // trailing space give an empty token and float.Parse throws.
                                    // Save writes them back joined by single spaces.
                                    aTableData.Values = att.Value.Split(' ').Select(a => float.Parse(a)).ToArray();
                                    break;

                                case "applength":
                                case "appradius":
                                case "appangle":
                                case "pierce":
                                case "nopiercezone":
                                case "nocornerprocangle":
                                case "cornerroundingradiusmin":
                                case "cornerroundingradiusideal":
                                case "cornerloopingradiusmin":
                                case "cornerloopingradiusideal":
                                    // The attribute name, not the lowered case label, is parsed,
                                    // so it must match the ESettings member spelling exactly.
                                    tableSetting.Add((ESettings)Enum.Parse(typeof(ESettings), att.Name.LocalName), att.Value);
                                    break;
                            }
                        }
                        // The dictionary is handed to this table and a new one is started, so no
                        // two tables share their settings.
                        aTableData.Settings = tableSetting;
                        aPageData.Tables.Add(aTableData);
                        tableSetting = new Dictionary<ESettings, string>();
                        break;
                    
                      case "settings":
                        foreach (var att in pageElement.Attributes())
                            pageSettings.Add((ESettings)Enum.Parse(typeof(ESettings), att.Name.LocalName), att.Value);
                        // The same hand-off as for tables: the page owns this dictionary and the
                        // next Settings element starts empty.
                        aPageData.Settings = pageSettings;
                        pageSettings = new Dictionary<ESettings, string>();
                        break;
                }
            }
        }

        public void Save(bool iShowMessage = false)
        {
            // Each section is cleared and rebuilt from memory, so any element or attribute that
            // the loader does not read is lost on save.
            mFieldTypes.RemoveAll();
            bool isKl59 = LaserDBBook.IsTrumpfKL59;
            foreach (var aField in FieldTyps)
            {
                var fld = new XElement("Field");
                fld.Add(new XAttribute("Id", aField.Id));
                fld.Add(new XAttribute("DisplayName", aField.DisplayName));
                // Group alone falls back to an empty string. XAttribute throws on a null value, so
                // the other string properties must be set.
                fld.Add(new XAttribute("Group", aField.Group??""));
                fld.Add(new XAttribute("Units", aField.Units));
                fld.Add(new XAttribute("Description", aField.Description));
                fld.Add(new XAttribute("Type", aField.Type));
                fld.Add(new XAttribute("Min", aField.Min));
                fld.Add(new XAttribute("Max", aField.Max));
                fld.Add(new XAttribute("Level", aField.Level));
                mFieldTypes.Add(fld);
            }

            mTableDefs.RemoveAll();
            foreach (var tableDef in LaserDBBook.PageTableDefs)
            {
                var table = new XElement("TableDef");
                mTableDefs.Add(table);
                table.Add(new XAttribute("Id", tableDef.Id));
                table.Add(new XAttribute("Name", tableDef.Name));
                var fieldsTable = new XElement("Fields");
                table.Add(fieldsTable);
                foreach (var field in tableDef.Fields)
                {
                    var aField = new XElement("Field");
                    aField.Add(new XAttribute("FieldId", field.F.Id));
                    aField.Add(new XAttribute("PFieldAddr", field.PFieldAddr));
                    fieldsTable.Add(aField);
                }
            }

            if (mPages == null)
            {
                mPages = new XElement("Pages");
                mLaserData.Root.Add(mPages);
            }
            else mPages.RemoveAll();

            foreach (var pageData in LaserDBBook.Pages)
            {
                var aPage = new XElement("Page");
                // Settings is added as the first child of Page, ahead of Tables, and only when it
                // has entries. On load, the Page is already current when Settings is read.
                if (pageData.Settings != null && pageData.Settings.Count > 0)
                {
                    var settings = new XElement("Settings");
                    foreach (var s in pageData.Settings) settings.Add(new XAttribute(s.Key.ToString(), s.Value));
                    aPage.Add(settings);
                }
                aPage.Add(new XAttribute("Id", pageData.Id));
                aPage.Add(new XAttribute("Material", pageData.Material));
                aPage.Add(new XAttribute("Thickness", pageData.Thickness));
                aPage.Add(new XAttribute("NozzleDiameter", pageData.NozzleDiameter));
                aPage.Add(new XAttribute("Gas", pageData.GasType));
                aPage.Add(new XAttribute("Surface", pageData.SurfaceTreatment));
                aPage.Add(new XAttribute("Film", pageData.Film));
                aPage.Add(new XAttribute("IsStitchCutEnabled", pageData.IsStitchCutEnabled));
                mPages.Add(aPage);

                var aTable = new XElement("Tables");
                aPage.Add(aTable);
                
                foreach (var tableData in pageData.Tables)
                {
                    var aTableData = new XElement("Table");
                    aTableData.Add(new XAttribute("TableDefId", tableData.S.Id));

                    // For this machine type the focus diameter and mode number kept per page id
                    // overwrite the table's own values before they are written. The value is cast
                    // to int first, so 2.7 is stored as 2. The in-memory table is changed as well.
                    if (isKl59)
                    {
                        int id = pageData.Id;
                        // The column is found by the field's display name. The index into Fields
                        // is used as the index into Values, so both must stay in the same order.
                        int index = tableData.S.Fields.FindIndex(f => f.F.DisplayName == "Img Ratio");
                        if (index != -1)
                        {
                            if (LaserDBBook.FocusDiameters.ContainsKey(id)) tableData.Values[index] = (int)LaserDBBook.FocusDiameters[id];
                        }

                        index = tableData.S.Fields.FindIndex(f => f.F.DisplayName == "BMI No.");
                        if (index != -1)
                        {
                            if (LaserDBBook.Varimodes.ContainsKey(id)) tableData.Values[index] = (int)LaserDBBook.Varimodes[id];
                        }

                    }
                    aTableData.Add(new XAttribute("Values", string.Join(" ", tableData.Values)));
                    foreach(var setting in tableData.Settings)
                        aTableData.Add(new XAttribute(setting.Key.ToString(), setting.Value));
                    aTable.Add(aTableData);
                }
            }

            // Everything is written back to the file the data was loaded from.
            mLaserData.Save(mFilename);
            if(iShowMessage) MessageBox.Show("Data saved", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public LaserDBBook LaserDBBook { get; }
        /// <summary>
        /// Static, so every instance shares this value.
        /// </summary>
        public static string LaserDBLevel { get; set; } = null;
    }
}
