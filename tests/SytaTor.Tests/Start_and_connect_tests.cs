using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SytaTor.Tests
{
    public class Start_and_connect_tests
    {
        [Fact]
        public void start_shows_version_and_waits_for_a_device()
        {
            Session.run(null, s =>
            {
                string version_txt;
                Assembly program = typeof(eltarel.Form_config_tool).Assembly;
                using (StreamReader reader = new StreamReader(program.GetManifestResourceStream("SytaTor.version.txt")))
                {
                    // The resource text is joined into one line by dropping its line feeds before
                    // it is compared with the version label.
                    version_txt = reader.ReadToEnd().Replace("\n", string.Empty);
                }
                Assert.Equal("Please connect device", s.status);
                Assert.Equal("Ver: 1.5.0 (" + version_txt + ")", s.get<ToolStripStatusLabel>("toolStripStatusLabel_version").Text);
                // With no device connected, only the two fixed tabs exist and the whole tab
                // control is disabled.
                Assert.Equal(new[] { "Config", "Firmware update" }, s.tab_names());
                Assert.False(s.get<TabControl>("tabControl_main").Enabled);
            });
        }

        [Fact]
        public void connect_to_presence_module_shows_version_and_presence_tab()
        {
            Session.run("presence", s =>
            {
                s.connect();
                // The app's tab is inserted at index 1, between Config and Firmware update.
                Assert.Equal("Presence event", s.tab_names()[1]);
                // After connecting, the parameter box holds the version string the module
                // reported.
                Assert.Equal("Radar Presence V3.2.1", s.param);
                Assert.True(s.get<TabControl>("tabControl_main").Enabled);
            });
        }

        [Fact]
        public void connect_to_counter_module_shows_counter_tab()
        {
            Session.run("counter", s =>
            {
                s.connect();
                Assert.Equal(new[] { "Config", "Counter event", "Firmware update" }, s.tab_names());
            });
        }

        [Fact]
        public void connect_to_bootloader_leaves_config_and_firmware_update()
        {
            Session.run("bootloader", s =>
            {
                s.connect();
                Assert.Equal(new[] { "Config", "Firmware update" }, s.tab_names());
                // A bootloader adds no app tab; its version string still reaches the parameter
                // box.
                Assert.Equal("IFXBOOT V1.0.4", s.param);
            });
        }

        [Fact]
        public void disconnect_resets_the_window()
        {
            Session.run("presence", s =>
            {
                s.connect();
                // Pressing the same button while connected disconnects, and the status, caption
                // and disabled tabs change at once, during the click.
                s.get<Button>("button_com").PerformClick();
                Assert.Equal("Please connect device", s.status);
                Assert.Equal("Connect", s.get<Button>("button_com").Text);
                Assert.False(s.get<TabControl>("tabControl_main").Enabled);
                // The pause lets the disconnect settle before the second connect proves the port
                // can be opened again.
                s.pump(300);
                s.connect();
            });
        }

        [Fact]
        public void connect_errors_name_the_cause()
        {
            Session.run(null, s =>
            {
                ComboBox comport = s.get<ComboBox>("comboBox_comport");
                // Clearing the selection as well as the text leaves no port name to use.
                comport.SelectedIndex = -1;
                s.press_connect(string.Empty);
                Assert.Equal("No comport selected", s.status);

                s.press_connect(Path.Combine(s.folder, "no_such_port"));
                // A failed open leaves the button reading Connect, so the user can try again.
                Assert.Equal("Fail to connect device", s.status);
                Assert.Equal("Connect", s.get<Button>("button_com").Text);
            });
        }
    }
}
