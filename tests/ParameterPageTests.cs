using System;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using ALRATO;
using CoreModules;
using MMIPlugin;
using Renrenia;
using Xunit;

/// <summary>
/// J18 parameter page, J22 copy application, J24 download definitions. Run from the start, each
/// ends where the stand-in's units are refused for lack of a product key (NetworkHandler.NewUnit,
/// J8's tests), so no unit reaches the tree, its unit menu or the page. Behind that, the page
/// takes its definition, values and copy requests only after its own key (OnInitPage,
/// InitProductKey) and the tree offers the download only from the key's flag (OnSelectUnit).
/// What runs without a key is the copy's status dialog, driven by the bus as the page sends it.
/// </summary>
public class ParameterPageTests
{
    static string Text(string key)
    {
        return new ResourceManager("MMIPlugin.Resources.MMIPlug-in", typeof(CopyApplicationDlg).Assembly).GetString(key);
    }

    [Fact]
    public void J22_CopyStatusDialogShowsProgressThenTheResultSentOnTheBusAndClosesItself()
    {
        string progress = null, result = null;
        Color color = Color.Empty;
        Exception error = null;
        Thread ui = new Thread(() =>
        {
            try
            {
                using (CopyApplicationDlg dialog = new CopyApplicationDlg())
                {
                    Label status = (Label)dialog.Controls["lblStatus"];
                    dialog.Status = CopyAppStats.WAITING;
                    // The page sends the result from its own thread once the data written back matches.
                    dialog.Shown += (s, e) =>
                    {
                        progress = status.Text;
                        ThreadPool.QueueUserWorkItem(_ => AEONum.TestIntegrity("CopyApplication").Event("Status.Show")
                            .ItemSet(null, new AEO("Status", CopyAppStats.SUCCESS)));
                    };
                    dialog.ShowDialog();
                    result = status.Text;
                    color = status.BackColor;
                }
            }
            catch (Exception ex) { error = ex; }
        });
        ui.IsBackground = true;
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        Assert.True(ui.Join(20000), "the dialog did not close itself");
        Assert.Null(error);
        Assert.Equal(Text("CA_Status_InProgress"), progress);
        Assert.Equal(Text("CA_Status_Succeeded"), result);
        Assert.Equal(Color.Green, color);
    }

    [Fact]
    public void PathChosenInTheNavigationBarBecomesTheUnitsCurrentPage()
    {
        Brimevel.RegisterFactory(new ProductKeysFactory());
        using (NetworkTests.Seen current = new NetworkTests.Seen("UnitPage", "Current"))
        using (Navigation bar = new Navigation())
        {
            NetworkTests.Publish("Navigation", "Select.Unit", new AEO("UnitPage", "", "Type", NetworkTests.LicensedType, "UnitID", "101N-0001", "Network", "bench"));
            bar.SetDirectory("Motor");
            AEO page = current.WaitFor(a => a.Value("UnitPage", "") == "Motor");
            Assert.Equal("101N-0001", page.Value("UnitID", ""));
            Assert.Equal("bench", page.Value("Network", ""));
        }
    }
}
