using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace SytaTor.Tests
{
    public class Config_tests
    {
        /// <summary>
        /// Chooses the item and waits for the read it sends at once.
        /// </summary>
        static void get(Session s, string item, string status)
        {
            s.select_item(item);
            s.wait_status(status);
        }

        /// <summary>
        /// Presses Get for the chosen item and waits for the reply.
        /// </summary>
        static void press_get(Session s, string status)
        {
            // Unlike get, this sends the read for the item already chosen, so it can re-read a
            // value without choosing the item again.
            s.get<Button>("button_get").PerformClick();
            s.wait_status(status);
        }

        [Fact]
        public void choosing_an_item_reads_it_and_get_reads_it_again()
        {
            Session.run("presence", s =>
            {
                s.connect();
                get(s, "Max range", "Get max range success");
                Assert.Equal("2.00", s.param);
                get(s, "Sensitivity", "Get sensitivity success");
                Assert.Equal("Medium", s.param);
                get(s, "Event control", "Get event control success");
                Assert.Equal("on", s.param);
                get(s, "Temperature", "Get temperature success");
                Assert.Matches(@"^2\d\.\d\d$", s.param);
                get(s, "Min range", "Get min range success");
                Assert.Equal("0.33", s.param);
                get(s, "Macro threshold", "Get macro threshold success");
                Assert.Equal("0.50", s.param);
                get(s, "Micro threshold", "Get micro threshold success");
                Assert.Equal("12.50", s.param);
                get(s, "Macro valid", "Get macro valid success");
                Assert.Equal("1.00", s.param);
                get(s, "Micro valid", "Get micro valid success");
                Assert.Equal("1.50", s.param);
                get(s, "Macro trigger range", "Get macro trigger range success");
                Assert.Equal("1", s.param);
                get(s, "Macro trigger delay", "Get macro trigger delay success");
                Assert.Equal("3", s.param);
                get(s, "Chirp per frame", "Get chirp per frame success");
                Assert.Equal("4", s.param);
                get(s, "Detect mode", "Get detect mode success");
                Assert.Equal("Macro then micro", s.param);
                get(s, "Unique ID", "Get unique ID success");
                Assert.Matches("^[0-9A-F]{16}$", s.param);
                string unique_id = s.param;

                // Clearing the param box first means that an equal value after Get can only come
                // from a new reply, not from text left over from the earlier read.
                s.get<ComboBox>("comboBox_param").Text = string.Empty;
                press_get(s, "Get unique ID success");
                Assert.Equal(unique_id, s.param);
            });
        }

        [Fact]
        public void counter_module_reads_gpio_mode()
        {
            Session.run("counter", s =>
            {
                s.connect();
                get(s, "GPIO mode", "Get GPIO mode success");
                Assert.Equal("LED drive mode", s.param);
                s.set("GPIO mode", "GPIO active mode");
                s.wait_status("Set success");
                press_get(s, "Get GPIO mode success");
                Assert.Equal("GPIO active mode", s.param);
            });
        }

        [Fact]
        public void set_writes_floats_and_reports_rejected_and_unparsed_values()
        {
            Session.run("presence", s =>
            {
                s.connect();
                s.set("Max range", "3.00");
                s.wait_status("Set success");
                // The first 8 bytes of the sent frame: header D9, command 03 (max range), payload
                // length 4 as 04 00 little-endian, then 3.0f as 00 00 40 40. 8 bytes at 3
                // characters each, less the last space, make the 23 characters.
                Assert.Equal("D9 03 04 00 00 00 40 40", s.get<TextBox>("textBox_command").Text.Substring(0, 23));
                press_get(s, "Get max range success");
                Assert.Equal("3.00", s.param);

                s.set("Max range", "6.00");
                s.wait_status("Set fail");
                s.set("Macro valid", "abc");
                // Text that does not parse as a number is checked at once, without waiting for any
                // reply.
                Assert.Equal("Error", s.status);
            });
        }

        [Fact]
        public void set_writes_list_indexes_bytes_and_int16_values()
        {
            Session.run("presence", s =>
            {
                s.connect();
                s.set("Detect mode", "Micro only");
                s.wait_status("Set success");
                press_get(s, "Get detect mode success");
                Assert.Equal("Micro only", s.param);

                s.set("Chirp per frame", "16");
                s.wait_status("Set success");
                Assert.StartsWith("D9 38 02 00 10 00", s.get<TextBox>("textBox_command").Text);
                press_get(s, "Get chirp per frame success");
                Assert.Equal("16", s.param);

                foreach (var item in new[] { Tuple.Create("Calibration rate", "2"), Tuple.Create("RFCW mode", "Mid"),
                                             Tuple.Create("Presence detect on/off", "on"), Tuple.Create("Signal verify mode", "Disable") })
                {
                    s.set(item.Item1, item.Item2);
                    s.wait_status("Set success");
                }
                s.set("RFCW mode", "2.5");
                s.wait_status("Set success");
                // A number typed for RFCW mode is sent as a 4-byte value (length 04 00), not as a
                // list index.
                Assert.StartsWith("D9 0B 04 00", s.get<TextBox>("textBox_command").Text);
            });
        }

        [Fact]
        public void threshold_write_makes_sensitivity_customize()
        {
            Session.run("presence", s =>
            {
                s.connect();
                s.set("Macro threshold", "0.80");
                s.wait_status("Set success");
                get(s, "Sensitivity", "Get sensitivity success");
                Assert.Equal("Customize", s.param);
                s.set("Sensitivity", "High");
                s.wait_status("Set success");
                press_get(s, "Get sensitivity success");
                Assert.Equal("High", s.param);
            });
        }

        [Fact]
        public void self_test_passes_and_fails()
        {
            Session.run("presence", s =>
            {
                s.connect();
                s.console("fail 2");
                s.set("Self test", "Test 1");
                s.wait_status("Test pass");
                s.set("Self test", "Test 2");
                s.wait_status("Test fail");
            });
        }

        [Fact]
        public void reset_config_reopens_the_port_and_restores_defaults()
        {
            Session.run("presence", s =>
            {
                s.connect();
                s.set("Max range", "4.00");
                s.wait_status("Set success");
                s.set("Reset config", string.Empty);
                s.wait_for(() => !s.get<TabControl>("tabControl_main").Enabled && !s.get<Panel>("panel_top").Enabled, "controls disabled");
                s.wait_for(() => s.get<TabControl>("tabControl_main").Enabled && s.get<Panel>("panel_top").Enabled, "controls enabled", 10000);
                get(s, "Max range", "Get max range success");
                Assert.Equal("2.00", s.param);
            });
        }

        [Fact]
        public void after_sleep_mode_the_next_command_wakes_the_module()
        {
            Session.run("presence", s =>
            {
                s.connect();
                s.set("Sleep mode", "Deep sleep");
                s.wait_status("Set success");
                get(s, "Max range", "Get max range success");
            });
        }

        [Fact]
        public void temperature_button_polls_until_clicked_again()
        {
            Session.run("presence", s =>
            {
                s.connect();
                RadioButton temperature = s.get<RadioButton>("radioButton_temperature");
                temperature.PerformClick();
                s.wait_for(() => Regex.IsMatch(temperature.Text, @"^Temperature: 2\d\.\d\d°C$"), "a temperature reading");
                string first = temperature.Text;
                // The second click must at once clear the reading and uncheck the button. 1200 ms
                // of pumping then shows that no late reading writes the text again.
                temperature.PerformClick();
                Assert.Equal("Temperature: ", temperature.Text);
                Assert.False(temperature.Checked);
                s.pump(1200);
                Assert.Equal("Temperature: ", temperature.Text);
            });
        }

        [Fact]
        public void crc16_of_the_check_string()
        {
            Session.run(null, s =>
            {
                byte[] text = Encoding.ASCII.GetBytes("123456789");
                Assert.Equal((UInt16)0x29B1, (UInt16)s.call("crc16", text, text.Length));
            });
        }

        /// <summary>
        /// Raw bytes written on the module's end, with the presence event tab open: each handled
        /// calibration frame adds one line to the calibration log.
        /// </summary>
        [Fact]
        public void receive_parser_skips_noise_joins_splits_and_drops_bad_frames()
        {
            Session.run(null, s =>
            {
                // With no module app, this test plays the module itself: it answers the version
                // query and then writes raw bytes. Command 0x10 is the calibration value frame.
                s.connect_answering("Radar Presence V3.2.1");
                s.select_tab("Presence event");
                RichTextBox log = s.get<RichTextBox>("richTextBox_calibrate");
                Func<string, byte[]> calibration = text => s.frame(0x10, Encoding.ASCII.GetBytes(text));
                // Mono's RichTextBox keeps the "\r\n" that the program appends.
                Func<string> log_text = () => log.Text.Replace("\r", string.Empty);

                // Three noise bytes come before the frame. None of them is the 0xD9 header, so the
                // parser must skip them.
                s.write_raw(new byte[] { 0x01, 0x55, 0x00 }.Concat(calibration("macro: 1, micro: 1")).ToArray());
                s.wait_for(() => log_text() == "macro: 1, micro: 1\n", "the frame after noise");

                byte[] split = calibration("macro: 2, micro: 2");
                // Only the 4-byte header and 3 payload bytes arrive at first. The 150 ms pause
                // lets the parser see an unfinished frame before the rest arrives.
                s.write_raw(split.Take(7).ToArray());
                s.pump(150);
                s.write_raw(split.Skip(7).ToArray());
                s.wait_for(() => log_text().EndsWith("macro: 2, micro: 2\n"), "the split frame");

                byte[] bad_crc = calibration("macro: 3, micro: 3");
                // Flipping the last CRC byte must drop "macro: 3", while the good frame right
                // behind it must still be read.
                bad_crc[bad_crc.Length - 1] ^= 0xFF;
                s.write_raw(bad_crc.Concat(calibration("macro: 4, micro: 4")).ToArray());
                s.wait_for(() => log_text().EndsWith("macro: 4, micro: 4\n"), "the frame after a bad CRC");

                // This false header names an unknown command and declares a 5-byte payload. The
                // parser must drop it and still find the real frame that starts inside those
                // claimed bytes.
                s.write_raw(new byte[] { 0xD9, 0x99, 0x05, 0x00 }.Concat(calibration("macro: 5, micro: 5")).ToArray());
                s.wait_for(() => log_text().EndsWith("macro: 5, micro: 5\n"), "the frame after an unknown command byte");

                string status = s.status;
                // An empty version frame must be taken without changing the status line.
                s.write_raw(s.frame(0x00, new byte[0]).Concat(calibration("macro: 6, micro: 6")).ToArray());
                s.wait_for(() => log_text().EndsWith("macro: 6, micro: 6\n"), "the frame after an empty one");
                Assert.Equal(status, s.status);
                // The full log proves the order of the frames and that only the bad-CRC frame (3)
                // was lost.
                Assert.Equal("macro: 1, micro: 1\nmacro: 2, micro: 2\nmacro: 4, micro: 4\nmacro: 5, micro: 5\nmacro: 6, micro: 6\n", log_text());
            });
        }
    }
}
