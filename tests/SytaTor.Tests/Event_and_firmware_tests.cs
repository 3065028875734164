using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace SytaTor.Tests
{
    public class Event_and_firmware_tests
    {
        [Fact]
        public void presence_tab_shows_in_and_out_events()
        {
            Session.run("presence", s =>
            {
                s.connect();
                s.select_tab("Presence event");
                Label event_label = s.get<Label>("label_event");
                // The tab starts with OUT, so any change seen next comes from the events sent
                // after this point.
                s.wait_for(() => event_label.Text == "OUT", "the presence state");

                s.console("in 2.0");
                s.wait_for(() => event_label.Text == "IN", "an IN event");
                Assert.Equal(Color.Red, event_label.ForeColor);
                Assert.Equal("1.75 - 2.25", s.get<Label>("label_distance").Text);
                Assert.Matches(@"^\d+\.\d\d$", s.get<Label>("label_time").Text);
                // As frame() builds them, the first four bytes are the start byte, the command and
                // a little-endian payload length, so 10 00 is a 16-byte payload.
                Assert.StartsWith("D9 06 10 00", s.get<TextBox>("textBox_event").Text);

                s.console("out");
                s.wait_for(() => event_label.Text == "OUT", "an OUT event");
                Assert.Equal(Color.Green, event_label.ForeColor);
                Assert.Equal("---", s.get<Label>("label_distance").Text);
                Assert.StartsWith("D9 07 08 00", s.get<TextBox>("textBox_event").Text);
            });
        }

        [Fact]
        public void presence_event_time_is_shown_in_seconds()
        {
            Session.run(null, s =>
            {
                s.connect_answering("Radar Presence V3.2.1");
                s.select_tab("Presence event");
                // A 16-byte payload: an 8-byte unsigned time of 12340, then two 4-byte floats, 2.0
                // and 0.25.
                byte[] payload = BitConverter.GetBytes(12340UL).Concat(BitConverter.GetBytes(2.0f)).Concat(BitConverter.GetBytes(0.25f)).ToArray();
                s.write_raw(s.frame(0x06, payload));
                s.wait_for(() => s.get<Label>("label_event").Text == "IN", "an IN event");
                // The time of 12340 shows as 12340 / 1000 with two decimals, giving 12.34.
                Assert.Equal("12.34", s.get<Label>("label_time").Text);
            });
        }

        [Fact]
        public void get_presence_event_on_config_tab_shows_the_frame()
        {
            Session.run("presence", s =>
            {
                s.connect();
                s.console("in 1.5");
                s.select_item("Get presence event");
                s.get<Button>("button_get").PerformClick();
                s.wait_status("Presence event received");
                Assert.StartsWith("D9 06 10 00", s.get<TextBox>("textBox_ack").Text);
            });
        }

        [Fact]
        public void calibration_log_shows_copies_and_clears()
        {
            Session.run("presence", s =>
            {
                s.connect();
                s.set("Calibration mode", "Enable");
                s.wait_status("Set success");
                s.select_tab("Presence event");
                RichTextBox log = s.get<RichTextBox>("richTextBox_calibrate");
                // Calibration messages arrive over time, so this waits up to 4000 ms for two lines
                // starting with "macro: " rather than the default 5000 ms.
                s.wait_for(() => log.Lines.Count(line => line.StartsWith("macro: ")) >= 2, "two calibration messages", 4000);
                Assert.True(log.Visible);
                Assert.Equal("Macro threshold: 0.50", s.get<Label>("label_macro_threshold").Text);
                Assert.Equal("Micro threshold: 12.50", s.get<Label>("label_micro_threshold").Text);

                s.get<Button>("button_copy_calibrate_log").PerformClick();
                // The clipboard holds the log text with each line feed turned into the platform's
                // newline.
                Assert.Equal(log.Text.Replace("\n", Environment.NewLine), Clipboard.GetText());

                s.select_tab("Config");
                Assert.False(log.Visible);
                // Leaving the tab hides the log and also empties it.
                Assert.Equal(string.Empty, log.Text);
            });
        }

        [Fact]
        public void counter_tab_reads_settings_and_shows_events()
        {
            Session.run("counter", s =>
            {
                s.connect();
                s.select_tab("Counter event");
                s.wait_for(() => s.get<TrackBar>("trackBar_counter_sensitivity").Value == 7, "the counter settings");
                Assert.Equal(12, s.get<TrackBar>("trackBar_entrance_width").Value);
                // The label shows the track bar value in tenths, so 12 reads "1.2".
                Assert.Equal("1.2", s.get<Label>("label_entrance_width").Text);
                Assert.Equal(25, s.get<TrackBar>("trackBar_ceiling_height").Value);
                Assert.Equal(11, s.get<TrackBar>("trackBar_min_person_height").Value);
                Assert.Equal(3, s.get<TrackBar>("trackBar_traffic_light_zone").Value);
                Assert.True(s.get<RadioButton>("radioButton_orientation_portrait").Checked);
                Assert.True(s.get<RadioButton>("radioButton_position_ceiling").Checked);
                Assert.False(s.get<CheckBox>("checkBox_reverse").Checked);

                Label in_count = s.get<Label>("label_in_count"), out_count = s.get<Label>("label_out_count");
                s.console("in");
                s.wait_for(() => in_count.Text == "1", "the in count");
                s.console("out");
                s.wait_for(() => out_count.Text == "1", "the out count");
                // The out event must not have moved the in count.
                Assert.Equal("1", in_count.Text);

                PictureBox image = s.get<PictureBox>("pictureBox_count_image");
                s.console("occupied");
                // Pixel (1, 1) tells the two images apart: a strong red channel marks the Stop
                // image and a strong green one marks the Go image.
                s.wait_for(() => ((Bitmap)image.Image).GetPixel(1, 1).R > 200, "the Stop image");
                s.console("free");
                s.wait_for(() => ((Bitmap)image.Image).GetPixel(1, 1).G > 150, "the Go image");
            });
        }

        [Fact]
        public void counter_tab_ignores_settings_out_of_range()
        {
            Session.run(null, s =>
            {
                s.connect_answering("Radar Counter V2.1.0");
                s.select_tab("Counter event");
                // Two frames are sent back to back in one write, each carrying a float that the
                // form must refuse.
                s.write_raw(s.frame(0x14, BitConverter.GetBytes(5.0f)).Concat(s.frame(0x1A, BitConverter.GetBytes(2.0f))).ToArray());
                s.wait_for(() => s.get<TrackBar>("trackBar_ceiling_height").Value == 20, "the ceiling height");
                // The track bars keep their starting values, 20 and 16, so neither frame changed
                // them.
                Assert.Equal(16, s.get<TrackBar>("trackBar_entrance_width").Value);
                Assert.Equal("1.6", s.get<Label>("label_entrance_width").Text);
            });
        }

        /// <summary>
        /// The end of a drag: the track bar loses the mouse capture.
        /// </summary>
        static void drag_to(Session s, string track_bar, int value, string status)
        {
            TrackBar bar = s.get<TrackBar>(track_bar);
            bar.Value = value;
            // Setting Value alone raises only ValueChanged, so this calls the protected
            // OnMouseCaptureChanged through reflection, and the form reacts as it would when the
            // mouse is released. The call dispatches virtually, so a TrackBar override runs if one
            // exists.
            typeof(Control).GetMethod("OnMouseCaptureChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { EventArgs.Empty });
            // The status text is the only sign that the setting reached the module and was
            // acknowledged.
            s.wait_status(status);
        }

        [Fact]
        public void counter_settings_are_sent_and_kept()
        {
            Session.run("counter", s =>
            {
                s.connect();
                s.select_tab("Counter event");
                // The drags must wait until the module's settings have loaded, or the loaded
                // values could overwrite them.
                s.wait_for(() => s.get<TrackBar>("trackBar_counter_sensitivity").Value == 7, "the counter settings");
                drag_to(s, "trackBar_ceiling_height", 20, "Set ceiling height success");
                drag_to(s, "trackBar_min_person_height", 15, "Set min person height success");
                drag_to(s, "trackBar_entrance_width", 25, "Set entrance width success");
                drag_to(s, "trackBar_traffic_light_zone", 8, "Set traffic light zone success");
                drag_to(s, "trackBar_counter_sensitivity", 2, "Set sensitivity success");

                Control.ControlCollection panel = s.get<FlowLayoutPanel>("flowLayoutPanel_counter_config").Controls;
                s.click(s.get<RadioButton>("radioButton_position_side"));
                s.wait_status("Set sensor position success");
                // A side position takes the ceiling height and minimum person height boxes out of
                // the panel; they stay as fields and come back below.
                Assert.False(panel.Contains(s.get<GroupBox>("groupBox_ceiling_height")));
                Assert.False(panel.Contains(s.get<GroupBox>("groupBox_min_person_height")));
                s.click(s.get<RadioButton>("radioButton_orientation_landscape"));
                s.wait_status("Set orientation success");
                s.click(s.get<CheckBox>("checkBox_reverse"));
                s.wait_status("Set reverse success");

                s.console("in");
                s.wait_for(() => s.get<Label>("label_out_count").Text == "1", "a reversed count");
                s.get<Button>("button_count_reset").PerformClick();
                s.wait_status("Reset count success");
                Assert.Equal("0", s.get<Label>("label_out_count").Text);

                s.select_tab("Config");
                // This changes the shared track bar while the counter tab is hidden; reopening the
                // tab must read 20 back from the module and replace this 16.
                s.get<TrackBar>("trackBar_ceiling_height").Value = 16;
                s.select_tab("Counter event");
                s.wait_for(() => s.get<RadioButton>("radioButton_position_side").Checked, "the kept position");
                s.wait_for(() => s.get<TrackBar>("trackBar_counter_sensitivity").Value == 2, "the kept sensitivity");
                Assert.Equal(20, s.get<TrackBar>("trackBar_ceiling_height").Value);
                Assert.Equal(25, s.get<TrackBar>("trackBar_entrance_width").Value);
                Assert.True(s.get<RadioButton>("radioButton_orientation_landscape").Checked);
                Assert.True(s.get<CheckBox>("checkBox_reverse").Checked);

                s.click(s.get<RadioButton>("radioButton_position_ceiling"));
                s.wait_status("Set sensor position success");
                Assert.True(panel.Contains(s.get<GroupBox>("groupBox_ceiling_height")));
            });
        }

        static void flash(Session s, byte[] image)
        {
            // The file lives in the session's temporary folder, so stop() deletes it with the
            // folder.
            string file = Path.Combine(s.folder, "firmware.bin");
            File.WriteAllBytes(file, image);
            s.get<TextBox>("textBox_file").Text = file;
            s.get<Button>("button_flash").PerformClick();
        }

        [Fact]
        public void select_takes_the_file_chosen_in_the_dialog()
        {
            Session.run("bootloader", s =>
            {
                s.connect();
                s.select_tab("Firmware update");
                string file = Path.Combine(s.folder, "firmware.bin");
                File.WriteAllBytes(file, new byte[512]);
                string filter = null;
                // This is the Windows Forms Timer, so its Tick runs on the UI thread inside the
                // modal loop of the dialog that button_select opens.
                Timer timer = new Timer { Interval = 300 };
                timer.Tick += (sender, e) =>
                {
                    // The dialog is found among the open forms by its title; until it appears,
                    // each tick returns and polling continues.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "Open");
                    if (dialog == null)
                        return;
                    timer.Stop();
                    // The exact-type check leaves out ComboBox subclasses, so only the two plain
                    // boxes remain: a filled filter box and an empty file name box.
                    ComboBox[] boxes = dialog.Controls.OfType<ComboBox>().Where(box => box.GetType() == typeof(ComboBox)).ToArray();
                    filter = boxes.Single(box => box.Text != string.Empty).Text;
                    boxes.Single(box => box.Text == string.Empty).Text = file;
                    dialog.Controls.OfType<Button>().Single(button => button.Text == "Open").PerformClick();
                };
                timer.Start();
                // PerformClick blocks until the dialog closes, which happens only when the timer
                // clicks Open.
                s.get<Button>("button_select").PerformClick();
                timer.Dispose();
                Assert.Equal("Bin Files (.bin)", filter);
                Assert.Equal(file, s.get<TextBox>("textBox_file").Text);
            });
        }

        [Fact]
        public void firmware_update_flashes_and_detects_the_new_app()
        {
            Session.run("presence", s =>
            {
                s.connect();
                s.select_tab("Firmware update");
                byte[] image = new byte[3 * 512];
                // The image is three 512-byte blocks with a counter version string at offset 700,
                // and after the flash the program detects the counter app.
                Encoding.ASCII.GetBytes("Radar Counter V2.1.0").CopyTo(image, 700);
                flash(s, image);
                // The tabs are disabled while flashing, so no other command can interleave with
                // the transfer.
                Assert.False(s.get<TabControl>("tabControl_main").Enabled);
                s.wait_status("Flashing finish and success", 20000);
                Assert.Equal(100, s.get<ProgressBar>("progressBar").Value);
                s.wait_for(() => s.tab_names().Contains("Counter event"), "the counter app");
                Assert.True(s.get<TabControl>("tabControl_main").Enabled);
            });
        }

        [Fact]
        public void firmware_update_runs_from_a_module_in_its_bootloader()
        {
            Session.run("bootloader", s =>
            {
                s.connect();
                s.select_tab("Firmware update");
                // An empty image passes the size check, since every size that gets past it in
                // these tests is a whole multiple of 512, but then fails on its content.
                flash(s, new byte[0]);
                s.wait_status("Firmware flash content invalid", 15000);

                // The failed update left the module in its bootloader; the next one runs through.
                flash(s, new byte[2 * 512]);
                s.wait_status("Flashing finish and success", 20000);
                Assert.Equal(100, s.get<ProgressBar>("progressBar").Value);
                s.wait_for(() => s.tab_names().Contains("Presence event"), "the presence app");
            });
        }

        [Fact]
        public void firmware_update_reports_bad_files_and_silent_modules()
        {
            Session.run(null, s =>
            {
                s.connect_answering("Radar Presence V3.2.1");
                s.select_tab("Firmware update");
                s.get<TextBox>("textBox_file").Text = Path.Combine(s.folder, "missing.bin");
                s.get<Button>("button_flash").PerformClick();
                // A missing file fails at once, during the click, so no wait is needed.
                Assert.Equal("Fail to open bin file", s.status);

                flash(s, new byte[100]);
                // 100 bytes is not a multiple of 512 and is refused before any write.
                s.wait_status("Bin file format invalid");

                // No module answers BOOT_ENTER.
                flash(s, new byte[512]);
                s.wait_status("Fail to enter bootloader mode", 15000);
            });
        }
    }
}
