/*
 * Loads a laser parameter XML file into an object model and writes it back. The constructor reads
 * four sections of the loaded document in order: field types into FieldTyps, table definitions
 * whose fields point at those shared FieldTyp objects, book-level settings, and pages whose tables
 * point at the definitions and hold one value per defined field. LaserDBBook holds the definitions
 * and pages, and its Add and Delete change the page list. Save rebuilds the Fields, TableDefs and
 * Pages elements inside the same XDocument from the model and writes the file, leaving the rest of
 * the document as it was loaded.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System;
using System.Windows;

namespace LaserTableConfigurator
{
    /// <summary>
    /// Keeps the loaded XDocument and references to its Fields, TableDefs and Pages elements, so
    /// Save works on the elements the constructor located and edits them in place.
    /// </summary>
    public class LaserDBData
    {
        /// <summary>
        /// Each entry is one element under Fields. Table fields reference these same instances, so
        /// an edit to one FieldTyp shows wherever it is used.
        /// </summary>
        public List<FieldTyp> FieldTyps { get; set; } = new List<FieldTyp>();
        /// <summary>
        /// Set once by the constructor. Its Pages list is the same list object that the page loop
        /// fills afterwards.
        /// </summary>
        public LaserDBBook LaserDBBook { get; }

        public LaserDBData(string filename)
        {
            mFilename = filename;
            // XDocument.Load throws if the file is missing or is not well-formed XML, and the
            // object is then never built.
            mLaserData = XDocument.Load(mFilename);
            var descendants = mLaserData.Descendants();

            // First searches all descendants, not only the root's children, takes the first
            // element named Fields in document order, and throws if there is none.
            mFieldTypes = descendants.First(a => a.Name == "Fields");

            //FieldType
            foreach (XElement lXElement in this.mFieldTypes.DescendantNodes())
            {
                // Every descendant element of Fields, at any depth, becomes one FieldTyp.
                // Attributes absent from an element leave the property at its default: 0, null or
                // the enum's zero value.
                FieldTyp fieldTyp = new FieldTyp();
                foreach (XAttribute attribute in lXElement.Attributes())
                {
                    string value = attribute.Value.Trim();
                    // Attribute names are matched in lower case, so Id, ID and id all fill the
                    // same property. Unknown attributes are skipped.
                    string name = attribute.Name.LocalName.ToLower();
                    switch (name)
                    {
                        case "id":
                            // uint.Parse throws on a negative or non-numeric id, and that stops
                            // the whole load.
                            fieldTyp.Id = uint.Parse(value);
                            break;
                        case "displayname":
                            fieldTyp.DisplayName = value;
                            break;
                        case "group":
                            fieldTyp.Group = value;
                            break;
                        case "units":
                            fieldTyp.Units = value;
                            break;
                        case "description":
                            fieldTyp.Description = value;
                            break;
                        case "type":
                            // Enum.Parse is case-sensitive here and throws on a name the enum
                            // lacks. Save writes enum names, so a saved file reads back.
                            fieldTyp.Type = (EFieldType)Enum.Parse(typeof(EFieldType), value);
                            break;
                        case "min":
                            // Numbers are read invariant, as XAttribute writes them.
                            fieldTyp.Min = float.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        case "max":
                            fieldTyp.Max = float.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        case "level":
                            fieldTyp.Level = (ELevelType)Enum.Parse(typeof(ELevelType), value);
                            break;
                    }
                }
                FieldTyps.Add(fieldTyp);
            }

            // As with Fields, First throws if no TableDefs element exists.
            mTableDefs = descendants.First(a => a.Name == "TableDefs");

            // The walk is flat: table holds the most recent TableDef, and the Fields and Field
            // elements that follow it in document order are attached to it. The file must
            // therefore list each TableDef before its Fields.
            TableDef table = null;
            List<TableDef> tablesDefs = new List<TableDef>();
            foreach (XElement lXElement in this.mTableDefs.DescendantNodes())
            {
                string hName = lXElement.Name.LocalName.ToLower();
                if (hName == "tabledef")
                {
                    // Create new TableDef
                    table = new TableDef();
                    tablesDefs.Add(table);

                    // Iterate attributes & assign to TableDef's properties.
                    foreach (XAttribute attribute in lXElement.Attributes())
                    {
                        string name = attribute.Name.LocalName.ToLower();
                        switch (name)
                        {
                            case "id":
                                table.Id = int.Parse(attribute.Value);
                                break;
                            case "name":
                                table.Name = attribute.Value;
                                break;
                        }
                    }
                }
                else if (hName == "fields")
                {
                    // A Fields element starts a fresh list. A TableDef with no Fields element
                    // keeps Fields null.
                    table.Fields = new List<Field>();
                }
                else if (hName == "field")
                {
                    Field field = new Field();
                    foreach (var attribute in lXElement.Attributes())
                    {
                        string name = attribute.Name.LocalName.ToLower();

                        switch (name)
                        {
                            case "fieldid":
                                // Resolves the id to a shared FieldTyp loaded above, which is why
                                // Fields are read before TableDefs. An id with no match leaves F
                                // null.
                                field.F = FieldTyps.FirstOrDefault(a => (uint)a.Id == int.Parse(attribute.Value));
                                break;
                            case "pfieldaddr":
                                field.PFieldAddr = int.Parse(attribute.Value);
                                break;
                        }
                    }
                    // The order of Fields sets value positions: in every table using this
                    // definition, Values[i] belongs to Fields[i].
                    table.Fields.Add(field);
                }
            }

            //Pages
            List<LaserDBPage> pages = new List<LaserDBPage>();
            Dictionary<ESettings, string> bookSettings = new Dictionary<ESettings, string>();
            // Only the first Settings element under LaserDBBook is read, because the break ends
            // the walk there. Unlike the page walk below, this name match is case-sensitive.
            XElement lLaserDBBook = descendants.FirstOrDefault(a => a.Name == "LaserDBBook");
            foreach (XElement node in lLaserDBBook.DescendantNodes())
            {
                if (node.Name.LocalName == "Settings")
                {
                    foreach (var attribute in node.Attributes())
                    {
                        // Each attribute name must be an ESettings name, or Enum.Parse throws. The
                        // value is kept as the raw string.
                        bookSettings.Add((ESettings)Enum.Parse(typeof(ESettings), attribute.Name.LocalName), attribute.Value);
                    }
                    break;
                }
            }

            // pages is still empty here, but it is the list the loop below fills, so the book ends
            // up seeing every page.
            LaserDBBook = new LaserDBBook { Pages = pages, PageTableDefs = tablesDefs, Settings = bookSettings };

            mPages = descendants.FirstOrDefault(a => a.Name == "Pages");
            // Without a Pages element the book keeps an empty page list, and Save creates the
            // element later.
            if (mPages == null)
                return;
            // This is another flat walk: page is the latest Page, and the Tables, Table and
            // Settings elements after it belong to it.
            LaserDBPage page = null;
            Dictionary<ESettings, string> settings = new Dictionary<ESettings, string>();
            Dictionary<ESettings, string> pageTableSettings = new Dictionary<ESettings, string>();
            foreach (XElement node in mPages.DescendantNodes())
            {
                string name = node.Name.LocalName.ToLower();
                switch (name)
                {
                    case "page":
                        // The empty list lets a Table be added even when no Tables wrapper
                        // precedes it.
                        page = new LaserDBPage { Tables = [] };
                        pages.Add(page);
                        foreach (var attribute in node.Attributes())
                        {
                            string value = attribute.Value.Trim();
                            string aname = attribute.Name.LocalName.ToLower();
                            switch (aname)
                            {
                                case "id":
                                    page.Id = int.Parse(value);
                                    break;
                                case "material":
                                    page.Material = value;
                                    break;
                                case "thickness":
                                    page.Thickness = float.Parse(value, CultureInfo.InvariantCulture);
                                    break;
                                case "nozzlediameter":
                                    page.NozzleDiameter = value;
                                    break;
                                case "gas":
                                    page.GasType = (EGasTypes)Enum.Parse(typeof(EGasTypes), value);
                                    break;
                                case "surface":
                                    page.SurfaceTreatment = (ETreatment)Enum.Parse(typeof(ETreatment), value);
                                    break;
                                case "film":
                                    page.Film = (EFilm)Enum.Parse(typeof(EFilm), value);
                                    break;
                                case "isstitchcutenabled":
                                    page.IsStitchCutEnabled = Boolean.Parse(value);
                                    break;
                            }
                        }
                        break;
                    case "tables":
                        // A Tables element replaces the list, dropping any tables already added
                        // for this page.
                        page.Tables = new List<TableData>();
                        break;
                    case "table":
                        TableData tableData = new TableData();
                        foreach (var attribute in node.Attributes())
                        {
                            string aname = attribute.Name.LocalName.ToLower();
                            switch (aname)
                            {
                                case "tabledefid":
                                    int tableDefID = int.Parse(attribute.Value);
                                    // First throws when no loaded TableDef has this id. The table
                                    // shares that definition object with every other table using
                                    // it.
                                    tableData.S = tablesDefs.First(a => a.Id == tableDefID);
                                    break;
                                case "values":
                                    // Values are separated by spaces; an empty attribute (a table
                                    // with no fields yet) gives no values.
                                    tableData.Values = attribute.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                                    break;
                                // Only these ten attribute names go into table settings, parsed
                                // with their original casing as ESettings names. Save writes every
                                // key of a table's Settings, but a key outside this list is not
                                // read back.
                                case "pierce":
                                case "appangle":
                                case "applength":
                                case "appradius":
                                case "nopiercezone":
                                case "nocornerprocangle":
                                case "cornerroundingradiusmin":
                                case "cornerroundingradiusideal":
                                case "cornerloopingradiusmin":
                                case "cornerloopingradiusideal":
                                    pageTableSettings.Add((ESettings)Enum.Parse(typeof(ESettings), attribute.Name.LocalName), attribute.Value);
                                    break;
                            }
                        }
                        // The collected dictionary is handed over and a new one started, so no two
                        // tables share a settings dictionary.
                        tableData.Settings = pageTableSettings;
                        page.Tables.Add(tableData);
                        pageTableSettings = new Dictionary<ESettings, string>();
                        break;
                    case "settings":
                        foreach (var attribute in node.Attributes())
                        {
                            settings.Add((ESettings)Enum.Parse(typeof(ESettings), attribute.Name.LocalName), attribute.Value);
                        }
                        // The same hand-over as for tables gives each page its own dictionary.
                        page.Settings = settings;
                        settings = new Dictionary<ESettings, string>();
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds three sections of the loaded document from the model and writes the file. It
        /// relies on the elements the constructor located.
        /// </summary>
        public void Save(bool iShowMessage = false)
        {
            // RemoveAll drops attributes as well as child nodes, so Fields is written back holding
            // only the new Field children.
            mFieldTypes.RemoveAll();
            foreach (var lFieldTyp in FieldTyps)
            {
                XElement root = new XElement("Field");
                root.Add(new XAttribute("Id", lFieldTyp.Id));
                // A string never typed (null, as FieldsView's Add leaves it) is written empty.
                root.Add(new XAttribute("DisplayName", lFieldTyp.DisplayName ?? ""));
                root.Add(new XAttribute("Group", lFieldTyp.Group ?? ""));
                root.Add(new XAttribute("Units", lFieldTyp.Units ?? ""));
                root.Add(new XAttribute("Description", lFieldTyp.Description ?? ""));
                // XAttribute turns enum values into their names through ToString, and the
                // Enum.Parse calls on load read those names back.
                root.Add(new XAttribute("Type", lFieldTyp.Type));
                root.Add(new XAttribute("Min", lFieldTyp.Min));
                root.Add(new XAttribute("Max", lFieldTyp.Max));
                root.Add(new XAttribute("Level", lFieldTyp.Level));
                mFieldTypes.Add(root);
            }

            // Each definition is written with its Fields in list order, which keeps value
            // positions aligned with the Values written further down.
            mTableDefs.RemoveAll();
            foreach (var lTableDefs in LaserDBBook.PageTableDefs)
            {
                XElement ltableDef = new XElement("TableDef");
                mTableDefs.Add(ltableDef);

                ltableDef.Add(new XAttribute("Id", lTableDefs.Id));
                // Name must not be null, because XAttribute rejects a null value.
                ltableDef.Add(new XAttribute("Name", lTableDefs.Name));

                XElement lFields = new XElement("Fields");
                ltableDef.Add(lFields);
                foreach (var lField in lTableDefs.Fields)
                {
                    XElement fieldRoot = new XElement("Field");
                    // F must be set. The id written is the shared FieldTyp's current Id, so
                    // renumbering a FieldTyp carries through to every definition that uses it.
                    fieldRoot.Add(new XAttribute("FieldId", lField.F.Id));
                    fieldRoot.Add(new XAttribute("PFieldAddr", lField.PFieldAddr));
                    lFields.Add(fieldRoot);
                }
            }

            // For a file loaded without Pages, a new Pages element is appended to the root.
            if (mPages == null)
            {
                mPages = new XElement("Pages");
                mLaserData.Root.Add(mPages);
            }
            else
            {
                mPages.RemoveAll();
            }
            foreach (var lLaserDBPage in LaserDBBook.Pages)
            {
                var page = new XElement("Page");
                // A null or empty settings dictionary writes no Settings element, and on load the
                // page then keeps its default empty dictionary.
                if (lLaserDBPage.Settings != null && lLaserDBPage.Settings.Count > 0)
                {
                    XElement lPageSettings = new XElement("Settings");
                    foreach (var lSetting in lLaserDBPage.Settings)
                        lPageSettings.Add(new XAttribute(lSetting.Key.ToString(), lSetting.Value));
                    page.Add(lPageSettings);
                }
                page.Add(new XAttribute("Id", lLaserDBPage.Id));
                // Material and NozzleDiameter must be non-null for the same reason as Name above.
                page.Add(new XAttribute("Material", lLaserDBPage.Material));
                page.Add(new XAttribute("Thickness", lLaserDBPage.Thickness));
                page.Add(new XAttribute("NozzleDiameter", lLaserDBPage.NozzleDiameter));
                page.Add(new XAttribute("Gas", lLaserDBPage.GasType));
                page.Add(new XAttribute("Surface", lLaserDBPage.SurfaceTreatment));
                page.Add(new XAttribute("Film", lLaserDBPage.Film));
                // The bool is written as true or false, which Boolean.Parse accepts on load.
                page.Add(new XAttribute("IsStitchCutEnabled", lLaserDBPage.IsStitchCutEnabled));
                mPages.Add(page);

                XElement tables = new XElement("Tables");
                page.Add(tables);
                foreach (var lTable in lLaserDBPage.Tables)
                {
                    XElement table = new XElement("Table");
                    table.Add(new XAttribute("TableDefId", lTable.S.Id));

                    // This static flag, shared by every book, makes Save overwrite two fields,
                    // found by display name, with the page's entry in the static dictionaries
                    // keyed by page id. The enum's underlying number is stored: an entry whose
                    // value is 3 puts 3.0 at that field's index. The in-memory Values change as
                    // well as the file.
                    if (LaserDBBook.IsTrumpfKL59)
                    {
                        var lPageID = lLaserDBPage.Id;
                        int imgRatio = lTable.S.Fields.FindIndex(f => f.F.DisplayName == "Img Ratio");
                        // If the field is missing from the definition (-1) or the page has no
                        // dictionary entry, the value stays as it is.
                        if (imgRatio != -1 && LaserDBBook.FocusDiameters.ContainsKey(lPageID))
                        {
                            lTable.Values[imgRatio] = (int)LaserDBBook.FocusDiameters[lPageID];
                        }
                        int imgBMINo = lTable.S.Fields.FindIndex(f => f.F.DisplayName == "BMI No.");
                        if (imgBMINo != -1 && LaserDBBook.Varimodes.ContainsKey(lPageID))
                        {
                            lTable.Values[imgBMINo] = (int)LaserDBBook.Varimodes[lPageID];
                        }
                    }
                    // Values are joined with single spaces to match the split on load, written
                    // invariant as they are read.
                    table.Add(new XAttribute("Values", string.Join(" ", lTable.Values.Select(v => v.ToString(CultureInfo.InvariantCulture)))));
                    // Each setting becomes an attribute named by its ESettings name.
                    foreach (var lSetting in lTable.Settings)
                        table.Add(new XAttribute(lSetting.Key.ToString(), lSetting.Value));
                    tables.Add(table);
                }
            }
            // Writes the whole document back to the loaded path, including sections not rebuilt
            // above, such as the book Settings.
            mLaserData.Save(mFilename);
            if (iShowMessage)
                MessageBox.Show("Data saved", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static string LaserDBLevel { get; set; }
        /// <summary>
        /// The loaded document. The three element fields below point into it, and Save edits them
        /// in place.
        /// </summary>
        private XDocument mLaserData;
        private XElement mFieldTypes;
        private XElement mTableDefs;
        private XElement mPages;
        private string mFilename;
    }

    /// <summary>
    /// Describes one parameter a table can hold. Table definitions reference instances of it
    /// through Field.F.
    /// </summary>
    public class FieldTyp
    {
        public uint Id { get; set; }
        public string DisplayName { get; set; }
        public string Group { get; set; }
        public string Units { get; set; }
        public string Description { get; set; }
        public EFieldType Type { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
        public ELevelType Level { get; set; }
        /// <summary>
        /// Each read returns a new array holding every value of the enum.
        /// </summary>
        public static Array LevelTypes { get { return Enum.GetValues(typeof(ELevelType)); } }
        public static Array FieldTypes { get { return Enum.GetValues(typeof(EFieldType)); } }

        public override string ToString()
        {
            // Produces eight comma-separated items: Id, the trimmed DisplayName, Units and
            // Description, Min, Max, Type, then Id again. Group and Level are not included, and a
            // null string comes out empty.
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7}",Id,DisplayName?.Trim(),Units?.Trim(),Description?.Trim(),Min,Max,Type.ToString().Trim(),Id);
        }
    }

    /// <summary>
    /// One position in a table definition: which FieldTyp it holds and its PFieldAddr number, both
    /// written back by Save.
    /// </summary>
    public class Field
    {
        public FieldTyp F { get; set; }
        public int PFieldAddr { get; set; }

        public Field() { }
    }

    /// <summary>
    /// A table layout shared by every TableData that points at it. The order of Fields fixes what
    /// each position of Values means.
    /// </summary>
    public class TableDef
    {
        public int Id;
        public string Name;
        public List<Field> Fields;
    }

    /// <summary>
    /// One table on a page: S is its definition, and Values holds one number per definition field,
    /// in the same order.
    /// </summary>
    public class TableData
    {
        public TableDef S;
        public float[] Values;
        /// <summary>
        /// The constructor replaces this with a per-table dictionary, and on reload only the ten
        /// names listed there are read back.
        /// </summary>
        public Dictionary<ESettings, string> Settings = new Dictionary<ESettings, string>();
    }

    /// <summary>
    /// Name, Factory and LaserSetupId are neither read nor written by LaserDBData. The other
    /// properties round-trip as Page attributes or child elements.
    /// </summary>
    public class LaserDBPage
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Factory { get; set; }
        public string Material { get; set; }
        public string NozzleDiameter { get; set; }
        public float Thickness { get; set; }
        public ETreatment SurfaceTreatment { get; set; }
        public EFilm Film { get; set; }
        public EGasTypes GasType { get; set; }
        public int LaserSetupId { get; set; }
        /// <summary>
        /// Null until set. The constructor and LaserDBBook.Add always set it, and Save iterates
        /// over it.
        /// </summary>
        public List<TableData> Tables { get; set; }
        public bool IsStitchCutEnabled { get; set; }
        public Dictionary<ESettings, string> Settings = new Dictionary<ESettings, string>();

    }

    /// <summary>
    /// The editable model: table definitions, pages and book settings from one file. The static
    /// members are shared by all instances and read in Save.
    /// </summary>
    public class LaserDBBook
    {
        public Dictionary<ESettings, string> Settings = new Dictionary<ESettings, string>();
        public int MachineID = 0;
        public List<TableDef> PageTableDefs;
        public List<LaserDBPage> Pages;
        public static bool IsTrumpfKL59 = false;
        public static Dictionary<int, EFocusDiameters> FocusDiameters = new Dictionary<int, EFocusDiameters>();
        public static Dictionary<int, EVarimode> Varimodes = new Dictionary<int, EVarimode>();

        /// <summary>
        /// Creates a page with the next id and one table for each table definition. With refPage
        /// given, it copies that page's settings and values by table position; otherwise every
        /// value is zero.
        /// </summary>
        public LaserDBPage Add(string material, float thickness, EGasTypes gasType, ETreatment treatment, EFilm film, string nozzleDia, bool iStitchCut, LaserDBPage refPage = null)
        {
            // The new id is the last page's id plus one, not the largest id. With pages 1, 4, 2 in
            // list order it is 3, and with no pages it is 1.
            LaserDBPage page = new LaserDBPage
            {
                Id = Pages.Count == 0 ? 1 : Pages.Last().Id + 1,
                Material = material,
                Thickness = thickness,
                GasType = gasType,
                SurfaceTreatment = treatment,
                Film = film,
                NozzleDiameter = nozzleDia,
                IsStitchCutEnabled = iStitchCut
            };
            var tables = new List<TableData>();
            for (int i = 0; i < PageTableDefs.Count; i++)
            {
                var td = PageTableDefs[i];
                var table = new TableData();
                table.S = td;
                // This assumes refPage has at least as many tables as there are definitions, in
                // the same order. A clone gets copies of its table settings.
                table.Values = refPage != null ? refPage.Tables[i].Values.ToArray() : new float[td.Fields.Count];
                if (refPage != null) table.Settings = new Dictionary<ESettings, string>(refPage.Tables[i].Settings);
                tables.Add(table);
            }

            page.Tables = tables;
            // Page settings are copied into a new dictionary. Without refPage, the page keeps its
            // default empty one.
            if (refPage != null) page.Settings = new Dictionary<ESettings, string>(refPage.Settings);
            // Appending at the end keeps the new page last, so the next Add counts from it.
            Pages.Add(page);
            return page;
        }

        /// <summary>
        /// Removes this exact object if it is present, and otherwise does nothing. Other ids are
        /// not renumbered, so deleting the last page lets the next Add reuse its id.
        /// </summary>
        public void Delete(LaserDBPage page)
        {
            Pages.Remove(page);
        }
    }
}
