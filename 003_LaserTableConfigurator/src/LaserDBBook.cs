namespace LaserTableConfigurator;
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

    public static Array LevelTypes => Enum.GetValues(typeof(ELevelType));
    public static Array FieldTypes => Enum.GetValues(typeof(EFieldType));

    public override string ToString()
    {
        // Comma-joined line with Id both first and last; a comma inside a text value would shift
        // the columns.
        return $"{Id},{DisplayName?.Trim()},{Units?.Trim()},{Description?.Trim()},{Min},{Max},{Type.ToString().Trim()},{Id}";
    }
}

public class Field
{
    public FieldTyp F { get; set; }
    /// <summary>
    /// -1 is the one address the validation rule lets repeat.
    /// </summary>
    public int PFieldAddr { get; set; }
}

public class TableDef
{
    public int Id;
    public string Name;
    public List<Field> Fields;
}

public class TableData
{
    public TableDef S;
    public Dictionary<ESettings, string> Settings = [];
    /// <summary>
    /// One value per field of S, in the same order as S.Fields.
    /// </summary>
    public float[] Values;
}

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
    public List<TableData> Tables { get; set; }
    public bool IsStitchCutEnabled { get; set; }

    public Dictionary<ESettings, string> Settings = [];
}

public class LaserDBBook
{
    #region Fields
    public int MachineID;
    public List<TableDef> PageTableDefs;
    public List<LaserDBPage> Pages;
    public Dictionary<ESettings, string> Settings = [];

    public static bool IsTrumpfKL59;
    public static Dictionary<int, EFocusDiameters> FocusDiameters = [];
    public static Dictionary<int, EVarimode> Varimodes = [];
    #endregion Fields

    #region Methods

    public LaserDBPage Add(string material, float thickness, EGasTypes gasType, ETreatment treatment, EFilm film, string nozzleDia,bool iStitchCut, LaserDBPage refPage = null)
    {
        // New Id is one past the last page's Id, or 1 when there are no pages.
        LaserDBPage l = new() { Id = (Pages.Count == 0) ? 1 : Pages.Last().Id + 1, Material = material, Thickness = thickness, GasType = gasType, SurfaceTreatment = treatment, Film = film, NozzleDiameter = nozzleDia, IsStitchCutEnabled = iStitchCut};
        List<TableData> temp = [];
        for (int i = 0; i < PageTableDefs.Count; i++)
        {
            TableDef tableDef = PageTableDefs[i];
            TableData tableData = new() { S = tableDef };
            // A reference page's values are copied by position, so its Tables must line up with
            // PageTableDefs; otherwise values start at zero.
            tableData.Values = refPage == null ? new float[tableDef.Fields.Count] : [.. refPage.Tables[i].Values];
            temp.Add(tableData);
        }
        l.Tables = temp;
        Pages.Add(l);
        return l;
    }

    public void Delete(LaserDBPage page)
    {
        Pages.Remove(page);
    }

    #endregion Methods
}//class
