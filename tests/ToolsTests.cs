using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Tools;
using Xunit;

public class ToolsTests
{
    // Speed has limits and a scaled display, Mode is shown through an enum; class 0 may display
    // Speed, class 1 may write it.
    const string Definition = @"<ECC>
<DEFINES><ENUM name=""Mode""><ITEM name=""0"">#Off</ITEM><ITEM name=""1"">#On</ITEM></ENUM></DEFINES>
<GROUP><GROUP name=""Motor"">
<PM name=""Speed"" address=""1"" min=""10"" max=""1000"" display=""@Motor.Speed/10""/>
<PM name=""Mode"" address=""2"" display=""$Mode[@Motor.Mode]""/>
<PM name=""Level"" address=""3"" min=""10"" max=""100"" valid=""@Motor.Mode""/>
</GROUP></GROUP>
<ACCESS><CLASS name=""0""><PM name=""Motor.Speed"" access=""D""/></CLASS><CLASS name=""1""><PM name=""Motor.Speed"" access=""W""/></CLASS></ACCESS>
</ECC>";

    internal static Parameters Load(string definition = Definition)
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        string plain = Path.Combine(dir, "def.xml"), encrypted = Path.Combine(dir, "def.ecc");
        File.WriteAllText(plain, definition);
        byte[] key = Encoding.ASCII.GetBytes("tests-own-key-16");
        Parameters p = new Parameters();
        p.Encrypt(plain, encrypted, key);
        p.Load(encrypted, key);
        Directory.Delete(dir, true);
        return p;
    }

    static readonly Parameters P = Load();

    [Fact]
    public void EncryptedDefinitionLoadsAndComputesDisplay()
    {
        IAttributes root = Load().Parameter.Attributes;
        ParameterData data = new ParameterData();
        // 500 as the unit sends it, most significant byte first
        data.Values["Motor.Speed"] = new ParameterDataItem(new byte[] { 0x01, 0xF4 }, 0, 1);
        data.Values["Motor.Mode"] = new ParameterDataItem(new byte[] { 0x00, 0x01 }, 0, 2);
        Assert.Equal(500.0, root.Double("Motor.Speed", "value", data));
        Assert.Equal("50", root.String("Motor.Speed", "display", data));
        Assert.Equal("On", root.String("Motor.Mode", "display", data));
    }

    [Fact]
    public void SetValueOutsideLimitsIsRefusedWithTheValue()
    {
        ParameterData data = new ParameterData();
        IValue speed = P.Parameter.Attributes.Object("Motor.Speed"), mode = P.Parameter.Attributes.Object("Motor.Mode");
        ParameterBelowMinException below = Assert.Throws<ParameterBelowMinException>(() => speed.SetValue(5, data));
        Assert.Equal("Motor.Speed", below.Message);
        Assert.Equal(5, below.Value);
        Assert.Equal(1001, Assert.Throws<ParameterAboveMaxException>(() => speed.SetValue(1001, data)).Value);
        Assert.Equal(2, Assert.Throws<ParameterOutOfRangeException>(() => mode.SetValue(2, data)).Value);
        speed.SetValue(10, data);
        Assert.Equal(10.0, speed.Double("value", data));

        // While Mode is off the limits apply and a refused value leaves the last one in place.
        IValue level = P.Parameter.Attributes.Object("Motor.Level");
        mode.SetValue(0, data);
        level.SetValue(20, data);
        Assert.Throws<ParameterBelowMinException>(() => level.SetValue(5, data));
        Assert.Equal(20.0, level.Double("value", data));
        mode.SetValue(1, data);
        level.SetValue(5, data);
        Assert.Equal(5.0, level.Double("value", data));
    }

    [Fact]
    public void ExpressionsBindModuloAndNegationTightlyAndReadDecimalsWithADot()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        Parameters p;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            p = Load(Definition.Replace("<PM name=\"Level\"", "<PM name=\"Sum\" address=\"4\" display=\"@Motor.Speed+7%4\"/>"
                + "<PM name=\"Negated\" address=\"5\" display=\"-@Motor.Speed+1\"/>"
                + "<PM name=\"Half\" address=\"6\" display=\"@Motor.Speed*0.5\"/><PM name=\"Level\""));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        ParameterData data = new ParameterData();
        data.Values["Motor.Speed"] = new ParameterDataItem(new byte[] { 0x01, 0xF4 }, 0, 1);
        Assert.Equal(503.0, p.Parameter.Attributes.Double("Motor.Sum", "display", data));
        Assert.Equal(-499.0, p.Parameter.Attributes.Double("Motor.Negated", "display", data));
        Assert.Equal(250.0, p.Parameter.Attributes.Double("Motor.Half", "display", data));
    }

    [Fact]
    public void AFieldOfANestedStructureIsReadByItsPath()
    {
        Parameters p = Load(Definition.Replace("<PM name=\"Level\"", "<STRUC name=\"Limits\"><STRUC name=\"Upper\"><PM name=\"Speed\" address=\"7\" display=\"123\"/></STRUC></STRUC><PM name=\"Level\""));
        Assert.Equal(123.0, p.Parameter.Attributes.Double("Motor.Limits.Upper.Speed", "display", new ParameterData()));
        Assert.Equal("123", p.Parameter.Attributes.String("Motor.Limits.Upper.Speed", "display", new ParameterData()));
    }

    [Fact]
    public void AccessRightsJoinTheClassesOfTheMask()
    {
        Access display = P.GetAccessRights("Motor.Speed", 1), write = P.GetAccessRights("Motor.Speed", 2), both = P.GetAccessRights("Motor.Speed", 3);
        Assert.True(display.Display && display.Read && !display.Write);
        Assert.True(write.Write && !write.Display);
        Assert.True(both.Display && both.Write);
        Assert.False(P.GetAccessRights("Motor.Mode", 3).Read);
        Assert.False(P.GetAccessRights("Motor.Speed", 4).Read);
        Task<Access> all = Task.Run(() => P.GetAccessRights("Motor.Speed", -1));
        Assert.True(all.Wait(5000) && all.Result.Display && all.Result.Write);
    }

    [Fact]
    public void ReadingAValueNotYetFetchedThrowsParameterMissing()
    {
        ParameterData data = new ParameterData();
        Assert.Equal("Motor.Speed", Assert.Throws<ParameterMissingException>(() => P.Parameter.Attributes.Double("Motor.Speed", "value", data)).Message);
        Assert.Throws<ParameterMissingException>(() => P.Parameter.Attributes.String("Motor.Speed", "display", data));
    }
}
