/*
 * Checks that LaserDBData reads a LaserMaster.config: field types, table definitions that refer to
 * them by id, book and page settings, and pages whose tables hold one value per field of their
 * definition. Each test changes the one XML string by text replacement and loads it from a new
 * temp folder. The book then adds, clones and deletes pages.
 */
using System.Globalization;
using System.IO;
using Xunit;

namespace Program.Tests.LaserDBData;

using LaserTableConfigurator;

public class LaserDBDataTests
{
    /// <summary>
    /// Table definition 1 uses both fields and definition 5 only field 2; page 4 has one table of
    /// each, with 2000 and 3500 for the two fields of table 1.
    /// </summary>
    const string Config = """
        <LaserMaster>
          <Fields>
            <Field Id="1" DisplayName="Power" Group="Cut" Units="W" Description="Laser power" Type="Integer" Min="0" Max="4000" Level="Level1" />
            <Field Id="2" DisplayName="Speed" Units="mm/min" Description="Feed" Type="Float" Min="0" Max="20000" Level="Default" />
          </Fields>
          <TableDefs>
            <TableDef Id="1" Name="Cutting.Large">
              <Fields><Field FieldId="1" PFieldAddr="3001" /><Field FieldId="2" PFieldAddr="3002" /></Fields>
            </TableDef>
            <TableDef Id="5" Name="Technology">
              <Fields><Field FieldId="2" PFieldAddr="-1" /></Fields>
            </TableDef>
          </TableDefs>
          <LaserDBBook><Settings PartGap="5" /></LaserDBBook>
          <Pages>
            <Page Id="4" Material="St37" Thickness="2" NozzleDiameter="1.5" Gas="O2" Surface="Scaled" Film="OneSide" IsStitchCutEnabled="false">
              <Settings CornerDwellTime="1" />
              <Tables>
                <Table TableDefId="1" Values="2000 3500" AppLength="3" />
                <Table TableDefId="5" Values="7" />
              </Tables>
            </Page>
          </Pages>
        </LaserMaster>
        """;

    static LaserDBData Load(string xml)
    {
        var dir = Directory.CreateTempSubdirectory("ltc").FullName;
        var file = Path.Combine(dir, "LaserMaster.config");
        File.WriteAllText(file, xml);
        return new LaserDBData(file);
    }

    [Fact]
    public void LoadsTheConfigThenAddsAndDeletesAPage()
    {
        var data = Load(Config);
        var book = data.LaserDBBook;
        var page = Assert.Single(book.Pages);

        Assert.Equal(ELevelType.Level1, data.FieldTyps[0].Level);
        // Table definitions share the field-type objects that are looked up by Id; they don't get
        // copies of their own.
        Assert.Same(data.FieldTyps[1], book.PageTableDefs[1].Fields[0].F);
        Assert.Equal("5", book.Settings[ESettings.PartGap]);
        Assert.Equal((EGasTypes.O2, ETreatment.Scaled, EFilm.OneSide), (page.GasType, page.SurfaceTreatment, page.Film));
        Assert.Equal("1", page.Settings[ESettings.CornerDwellTime]);
        Assert.Equal(new[] { 2000f, 3500f }, page.Tables[0].Values);
        Assert.Equal("3", page.Tables[0].Settings[ESettings.AppLength]);
        // A table that has only Values still gets a settings collection, which is empty.
        Assert.Empty(page.Tables[1].Settings);

        // Cloning from page 4 gives Id 5, one past the highest page id. The values and settings of
        // the page and of its tables are copied into new collections, so editing the clone leaves
        // the source alone.
        var clone = book.Add("St37", 3, EGasTypes.N2, ETreatment.None, EFilm.None, "2.0", true, page);
        Assert.Equal(5, clone.Id);
        Assert.Equal(page.Tables[0].Values, clone.Tables[0].Values);
        Assert.NotSame(page.Tables[0].Values, clone.Tables[0].Values);
        Assert.Equal("1", clone.Settings[ESettings.CornerDwellTime]);
        Assert.Equal("3", clone.Tables[0].Settings[ESettings.AppLength]);
        Assert.NotSame(page.Tables[0].Settings, clone.Tables[0].Settings);

        book.Delete(page);
        Assert.Same(clone, Assert.Single(book.Pages));
    }

    [Fact]
    public void NumbersAreReadInvariantUnderACommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
        try
        {
            // Under nl-NL, whose decimal sign is a comma, the dotted numbers must still read as
            // 1.5, 0.5 and 2.5; together they cover a page value, a field limit and a table value.
            var data = Load(Config.Replace("Thickness=\"2\"", "Thickness=\"1.5\"").Replace("Max=\"20000\"", "Max=\"0.5\"").Replace("Values=\"7\"", "Values=\"2.5\""));

            Assert.Equal(1.5f, data.LaserDBBook.Pages[0].Thickness);
            Assert.Equal(0.5f, data.FieldTyps[1].Max);
            Assert.Equal(new[] { 2.5f }, data.LaserDBBook.Pages[0].Tables[1].Values);
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void ABookWithoutPagesStartsAtPageOneWithZeroValues()
    {
        // The raw string loses its common indentation, so "  <Pages>" with two spaces finds the
        // Pages element; cutting there and closing the root leaves a book with no pages.
        var book = Load(Config[..Config.IndexOf("  <Pages>")] + "</LaserMaster>").LaserDBBook;

        // With no pages the new Id is 1, and each table gets a zero for every field of its
        // definition: two for table 1 and one for table 5.
        var page = book.Add("Al", 1, EGasTypes.Air, ETreatment.None, EFilm.None, "1.0", false);

        Assert.Equal(1, page.Id);
        Assert.Equal(new[] { 0f, 0f }, page.Tables[0].Values);
        Assert.Single(page.Tables[1].Values);
    }

    [Fact]
    public void ATableWithoutFieldsLoadsWithNoValues()
    {
        // Save writes Values="" for the empty table that TablesView's Add Table gives every page.
        var page = Load(Config.Replace("<Fields><Field FieldId=\"2\" PFieldAddr=\"-1\" /></Fields>", "<Fields />").Replace("Values=\"7\"", "Values=\"\"")).LaserDBBook.Pages[0];

        Assert.Empty(page.Tables[1].S.Fields);
        Assert.Empty(page.Tables[1].Values);
    }

    [Fact]
    public void APageWithoutTablesLoadsWithNoTables()
    {
        // Save writes the tables of every page.
        var page = Load(Config.Replace("</Pages>", "<Page Id=\"6\" Material=\"Al\" Thickness=\"1\" NozzleDiameter=\"1.0\" Gas=\"N2\" Surface=\"None\" Film=\"None\" /></Pages>")).LaserDBBook.Pages[1];

        Assert.Empty(page.Tables);
    }

    [Fact]
    public void ATableOfAnUnknownDefinitionFailsTheLoad()
    {
        // TableDefId 9 matches no definition, and the load throws rather than skipping the table.
        Assert.Throws<InvalidOperationException>(() => Load(Config.Replace("TableDefId=\"5\"", "TableDefId=\"9\"")));
    }
}
