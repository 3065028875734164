using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.IO.Ports;
using System.Text;
using System.Globalization;
using SytaTor.Properties;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Text.RegularExpressions;
using System.Windows.Forms.DataVisualization.Charting;

namespace eltarel
{
    /// <summary>
    /// The form owns the serial port, the receive buffer and the ack fields. Three kinds of
    /// background thread use them: the receive loop, the temperature timer and the firmware
    /// flasher. Each of these reaches controls only through Invoke, while reading and writing the
    /// plain fields directly.
    /// </summary>
    public class Form_config_tool : Form
    {

        /// <summary>
        /// Any state other than NORMAL makes the next version reply choose the app layout in
        /// command_handle, which then sets NORMAL. FWUP_RECONNECT also keeps that one reply out of
        /// the per-tab display handling. DISCONNECTED is set on Disconnect and FIRST_CONNECT on
        /// Connect.
        /// </summary>
        enum connection_status { DISCONNECTED, FIRST_CONNECT, FWUP_RECONNECT, NORMAL };
        /// <summary>
        /// form_app_update compares its argument with the current value and takes a shortcut when
        /// they match. Starting at APP_NULL therefore makes the constructor's first call to it
        /// apply the full bootloader layout.
        /// </summary>
        enum app_list { APP_NULL, APP_BOOTLOADER, APP_PRESENCE, APP_COUNTER }
        /// <summary>
        /// The ordinals of these three enums line up with the byte values the counter controls
        /// send: portrait 0 and landscape 1, ceiling 0 and side 1, and GPIO mode combo indexes 0
        /// and 1.
        /// </summary>
        enum counter_orientation { COUNTER_ORIENTATION_PORTRAIT, COUNTER_ORIENTATION_LANDSCAPE };
        enum counter_position { COUNTER_POSITION_CEILING, COUNTER_POSITION_DOOR_SIDE };
        enum counter_gpio_mode { GPIO_LED_DRIVE_MODE, GPIO_ACTIVE_MODE };
        /// <summary>
        /// Each value is the byte carried at offset 1 of a frame in either direction.
        /// serial_data_process drops any received frame whose command byte is not a member of this
        /// enum, so a new device message must be added here before it can be received. An ACK frame
        /// carries the acknowledged command and its result as its first two payload bytes.
        /// </summary>
        enum command_list : int
        {
            CMD_ID_VERSION = 0x00,
            CMD_ID_RAW_DATA = 0x01,
            CMD_ID_ACK = 0x02,
            CMD_ID_MAX_RANGE = 0x03,
            CMD_ID_SENSITIVITY = 0x04,
            CMD_ID_STATUS_CTRL = 0x05,
            CMD_ID_IN_EVENT = 0x06,
            CMD_ID_OUT_EVENT = 0x07,
            CMD_ID_RESET = 0x08,                //8
            CMD_ID_GET_PRESENCE = 0x09,
            CMD_ID_PRESENCE_ON_OFF = 0x0A,      //10
            CMD_ID_RFCW_TEST = 0x0B,
            CMD_ID_SELF_TEST = 0x0C,
            CMD_ID_TEMPERATURE = 0x0D,
            CMD_ID_SLEEP_MODE = 0x0E,
            CMD_ID_CALIBRATE_MODE = 0x0F,
            CMD_ID_CALIBRATE_VAL = 0x10,
            CMD_ID_CALIBRATE_RATE = 0x11,
            CMD_ID_PRODUCTION_TEST = 0x12,
            CMD_ID_OUTPIN_TEST = 0x13,

            CMD_ID_COUNTER_ENTRANCE_WIDTH = 0x14,
            CMD_ID_COUNTER_ORIENTATION = 0x15,
            CMD_ID_COUNTER_INOUT_COUNT = 0x16,
            CMD_ID_COUNTER_INOUT_REVERSE = 0x17,
            CMD_ID_COUNTER_EVENT = 0x18,            //24
            CMD_ID_COUNTER_SENSOR_POSITION = 0x19,
            CMD_ID_COUNTER_CEILING_HEIGHT = 0x1A,
            CMD_ID_COUNTER_MIN_PERSON_HEIGHT = 0x1B,
            CMD_ID_COUNTER_TRAFFIC_LIGHT_ZONE = 0x1C,
            CMD_ID_COUNTER_SENSITIVITY = 0x1D,
            CMD_ID_COUNTER_GPIO_MODE = 0x1E,        //30

            CMD_ID_SIGNAL_VERIFY_MODE = 0x1F,
            CMD_ID_SIGNAL_VERIFY_VAL = 0x20,        //32

            CMD_ID_MIN_RANGE = 0x30,
            CMD_ID_MACRO_THRESHOLD = 0x31,
            CMD_ID_MICRO_THRESHOLD = 0x32,
            CMD_ID_MACRO_VALID = 0x33,
            CMD_ID_MICRO_VALID = 0x34,
            CMD_ID_DETECT_MODE = 0x35,
            CMD_ID_MACRO_TRIG_RANGE = 0x36,
            CMD_ID_MACRO_TRIG_DELAY = 0x37,
            CMD_ID_PRESENCE_CHIRP_PER_FRAME = 0x38,     //56

            /// <summary>
            /// BOOT_ENTER, ERASE_FLASH, WRITE_FLASH, VERIFY_FLASH and BOOT_EXIT are the steps
            /// flash_firmware sends in that order.
            /// </summary>
            CMD_ID_BOOT_ENTER = 0xF0,               //0xF0
            CMD_ID_ERASE_FLASH = 0xF1,
            CMD_ID_WRITE_FLASH = 0xF2,
            CMD_ID_VERIFY_FLASH = 0xF3,
            CMD_ID_BOOT_EXIT = 0xF4,
            CMD_ID_JTAG_LOCK = 0xF5,
            CMD_ID_FLASH_CHECKSUM = 0xF6,
            CMD_ID_MCU_UNIQUEID = 0xF7              //0xF7

        };
        /// <summary>
        /// Keys for the item dictionaries below. The drop-down is filled by enumerating the active
        /// dictionary, so the order the user sees follows the dictionary initializers, not the
        /// order of this enum.
        /// </summary>
        enum item_list { VERSION, MAX_RANGE, SENSITIVITY, EVENT_CONTROL, GET_PRESENCE_EVENT, PRESENCE_ON_OFF, RFCW_TEST,
                         SELF_TEST, PRODUCTION_TEST, GPIO_TEST, COUNTER_MAX_RANGE, COUNTER_ORIENTATION, COUNTER_INOUT_COUNT,
                         COUNTER_INOUT_REVERSE, COUNTER_EVENT, COUNTER_GPIO_MODE, TEMPERATURE, SLEEP_MODE, CALIBRATE_MODE,
                         CALIBRATE_RATE, SIGNAL_VERIFY_MODE, PRESENCE_DETECT_MODE, MIN_RANGE, MACRO_THRESHOLD, MICRO_THRESHOLD,
                         MACRO_VALID, MICRO_VALID, MACRO_TRIGGER_RANGE, MACRO_TRIGGER_DELAY, CHIRP_PER_FRAME, UNIQUE_ID, RESET};
        /// <summary>
        /// Ordinals are compared with byte 8 of a counter-event payload. Values 0 and 1 carry
        /// updated in/out totals. Values 2 and 3 switch the traffic image between stop and go.
        /// </summary>
        enum counter_event_list { COUNTER_EVENT_IN, COUNTER_EVENT_OUT, COUNTER_EVENT_OCCUPIED, COUNTER_EVENT_FREE }

        /// <summary>
        /// Pairs the text shown in comboBox_item with the command byte sent for it. The text is
        /// also the lookup key: item_isequal and get_command_id both match on it, so texts must be
        /// unique within one dictionary.
        /// </summary>
        public class config_item
        {
            public String Item_str { get; set; }
            public int Cmd_id { get; set; }

        }

        /// <summary>
        /// Items offered when the version reply names neither the bootloader nor the counter app.
        /// PRODUCTION_TEST and GPIO_TEST stay in this dictionary, but form_app_update leaves them
        /// out of the drop-down.
        /// </summary>
        Dictionary<item_list, config_item> config_item_list_presence = new Dictionary<item_list, config_item>() {
            {item_list.VERSION,              new config_item() {Item_str = "Version",                   Cmd_id = (int) command_list.CMD_ID_VERSION} },
            {item_list.MAX_RANGE,            new config_item() {Item_str = "Max range",                 Cmd_id = (int) command_list.CMD_ID_MAX_RANGE} },
            {item_list.SENSITIVITY,          new config_item() {Item_str = "Sensitivity",               Cmd_id = (int) command_list.CMD_ID_SENSITIVITY} },
            {item_list.EVENT_CONTROL,        new config_item() {Item_str = "Event control",             Cmd_id = (int) command_list.CMD_ID_STATUS_CTRL} },
            {item_list.GET_PRESENCE_EVENT,   new config_item() {Item_str = "Get presence event",        Cmd_id = (int) command_list.CMD_ID_GET_PRESENCE} },
            {item_list.PRESENCE_ON_OFF,      new config_item() {Item_str = "Presence detect on/off",    Cmd_id = (int) command_list.CMD_ID_PRESENCE_ON_OFF} },
            {item_list.RFCW_TEST,            new config_item() {Item_str = "RFCW mode",                 Cmd_id = (int) command_list.CMD_ID_RFCW_TEST} },
            {item_list.SELF_TEST,            new config_item() {Item_str = "Self test",                 Cmd_id = (int) command_list.CMD_ID_SELF_TEST} },
            {item_list.PRODUCTION_TEST,      new config_item() {Item_str = "Production test",           Cmd_id = (int) command_list.CMD_ID_PRODUCTION_TEST} },
            {item_list.GPIO_TEST,            new config_item() {Item_str = "GPIO test",                 Cmd_id = (int) command_list.CMD_ID_OUTPIN_TEST} },
            {item_list.TEMPERATURE,          new config_item() {Item_str = "Temperature",               Cmd_id = (int) command_list.CMD_ID_TEMPERATURE} },
            {item_list.SLEEP_MODE,           new config_item() {Item_str = "Sleep mode",                Cmd_id = (int) command_list.CMD_ID_SLEEP_MODE} },
            {item_list.CALIBRATE_MODE,       new config_item() {Item_str = "Calibration mode",          Cmd_id = (int) command_list.CMD_ID_CALIBRATE_MODE} },
            {item_list.CALIBRATE_RATE,       new config_item() {Item_str = "Calibration rate",          Cmd_id = (int) command_list.CMD_ID_CALIBRATE_RATE} },
            {item_list.PRESENCE_DETECT_MODE, new config_item() {Item_str = "Detect mode",               Cmd_id = (int) command_list.CMD_ID_DETECT_MODE} },
            {item_list.SIGNAL_VERIFY_MODE,   new config_item() {Item_str = "Signal verify mode",        Cmd_id = (int) command_list.CMD_ID_SIGNAL_VERIFY_MODE} },
            {item_list.MIN_RANGE,            new config_item() {Item_str = "Min range",                 Cmd_id = (int) command_list.CMD_ID_MIN_RANGE} },
            {item_list.MACRO_THRESHOLD,      new config_item() {Item_str = "Macro threshold",           Cmd_id = (int) command_list.CMD_ID_MACRO_THRESHOLD} },
            {item_list.MICRO_THRESHOLD,      new config_item() {Item_str = "Micro threshold",           Cmd_id = (int) command_list.CMD_ID_MICRO_THRESHOLD} },
            {item_list.MACRO_VALID,          new config_item() {Item_str = "Macro valid",               Cmd_id = (int) command_list.CMD_ID_MACRO_VALID} },
            {item_list.MICRO_VALID,          new config_item() {Item_str = "Micro valid",               Cmd_id = (int) command_list.CMD_ID_MICRO_VALID} },
            {item_list.MACRO_TRIGGER_RANGE,  new config_item() {Item_str = "Macro trigger range",       Cmd_id = (int) command_list.CMD_ID_MACRO_TRIG_RANGE} },
            {item_list.MACRO_TRIGGER_DELAY,  new config_item() {Item_str = "Macro trigger delay",       Cmd_id = (int) command_list.CMD_ID_MACRO_TRIG_DELAY} },
            {item_list.CHIRP_PER_FRAME,      new config_item() {Item_str = "Chirp per frame",           Cmd_id = (int) command_list.CMD_ID_PRESENCE_CHIRP_PER_FRAME} },
            {item_list.UNIQUE_ID,            new config_item() {Item_str = "Unique ID",                 Cmd_id = (int) command_list.CMD_ID_MCU_UNIQUEID} },
            {item_list.RESET,                new config_item() {Item_str = "Reset config",              Cmd_id = (int) command_list.CMD_ID_RESET} } };

        /// <summary>
        /// Counter app items. PRESENCE_ON_OFF keeps the same command byte under a counter label.
        /// item_isequal(…, PRESENCE_ON_OFF) therefore matches the text "Counter detect on/off"
        /// while this list is active.
        /// </summary>
        Dictionary<item_list, config_item> config_item_list_counter = new Dictionary<item_list, config_item>() {
            {item_list.VERSION,              new config_item() {Item_str = "Version",                   Cmd_id = (int) command_list.CMD_ID_VERSION} },
            {item_list.PRESENCE_ON_OFF,      new config_item() {Item_str = "Counter detect on/off",    Cmd_id = (int) command_list.CMD_ID_PRESENCE_ON_OFF} },
            {item_list.COUNTER_GPIO_MODE,    new config_item() {Item_str = "GPIO mode",                 Cmd_id = (int) command_list.CMD_ID_COUNTER_GPIO_MODE} },
            {item_list.SIGNAL_VERIFY_MODE,   new config_item() {Item_str = "Signal verify mode",        Cmd_id = (int) command_list.CMD_ID_SIGNAL_VERIFY_MODE} },
            {item_list.RFCW_TEST,            new config_item() {Item_str = "RFCW mode",                 Cmd_id = (int) command_list.CMD_ID_RFCW_TEST} },
            {item_list.SELF_TEST,            new config_item() {Item_str = "Self test",                 Cmd_id = (int) command_list.CMD_ID_SELF_TEST} },
            {item_list.PRODUCTION_TEST,      new config_item() {Item_str = "Production test",           Cmd_id = (int) command_list.CMD_ID_PRODUCTION_TEST} },
            {item_list.TEMPERATURE,          new config_item() {Item_str = "Temperature",               Cmd_id = (int) command_list.CMD_ID_TEMPERATURE} },
            {item_list.SLEEP_MODE,           new config_item() {Item_str = "Sleep mode",                Cmd_id = (int) command_list.CMD_ID_SLEEP_MODE} },
            {item_list.UNIQUE_ID,            new config_item() {Item_str = "Unique ID",                 Cmd_id = (int) command_list.CMD_ID_MCU_UNIQUEID} },
            {item_list.RESET,                new config_item() {Item_str = "Reset config",              Cmd_id = (int) command_list.CMD_ID_RESET} } };

        /// <summary>
        /// In bootloader mode only the version can be read. A version reply is also what
        /// flash_firmware uses to confirm that the bootloader is running.
        /// </summary>
        Dictionary<item_list, config_item> config_item_list_bootloader = new Dictionary<item_list, config_item>() {
            {item_list.VERSION,              new config_item() {Item_str = "Version",                   Cmd_id = (int) command_list.CMD_ID_VERSION} } };

        /// <summary>
        /// First byte of every frame in both directions. The receiver resynchronises by searching
        /// the buffer for this value.
        /// </summary>
        const Byte PACKET_HEADER = 0xD9;
        /// <summary>
        /// Bytes read from the port that do not yet make a complete frame. Only serial_data_process
        /// on the receive thread changes it; it is emptied whenever the port is found closed.
        /// </summary>
        private Byte[] _receive_data = { };
        /// <summary>
        /// Set from ACK payloads by command_handle and reset to -1 by send_command before each
        /// write. flash_firmware_send_command can therefore tell a fresh reply from a stale one.
        /// Every handler shown treats ack_result 1 as success.
        /// </summary>
        private int ack_result = -1;
        /// <summary>
        /// Command byte that the most recent ACK acknowledged; -1 until one arrives after the last
        /// send.
        /// </summary>
        private int ack_command = -1;
        /// <summary>
        /// Command byte of the last handled frame, ACK frames included, in which case it equals
        /// CMD_ID_ACK rather than the acknowledged command.
        /// </summary>
        private int recv_command = -1;
        /// <summary>
        /// Raised by command_handle after the fields above and recv_payload are filled.
        /// flash_firmware_send_command polls it from the flash thread, and send_command clears it.
        /// </summary>
        private Boolean ack_received = false;
        /// <summary>
        /// Copy of the last non-ACK payload; ACK frames leave it unchanged. flash_firmware reads it
        /// directly to check the bootloader's version text.
        /// </summary>
        private Byte[] recv_payload;
        /// <summary>
        /// Set when the device acknowledges a sleep-mode Set. send_command then writes one zero
        /// byte ahead of its next packet and clears the flag.
        /// </summary>
        private Boolean sleep_entered = false;
        /// <summary>
        /// Last temperature reported. It is kept whichever tab is selected, so the calibration CSV
        /// can append a current value.
        /// </summary>
        private float current_temperature = 0;
        /// <summary>
        /// Counts consecutive polls that found no incoming bytes. After 50 such polls, at least
        /// half a second at the 10 ms poll sleep, serial_data_process drops the oldest buffered
        /// byte on every further empty poll. A partial or corrupt frame therefore cannot hold up
        /// parsing forever. Only a frame that passes its CRC resets it.
        /// </summary>
        private int data_timeout_count=0;
        /// <summary>
        /// Replaced by a new object on each Connect. The receive thread reads this field on every
        /// poll, so it follows whichever port was opened last.
        /// </summary>
        private SerialPort serial_port;
        /// <summary>
        /// timer_thread is started in the constructor. serial_data_rx_thread is started on the
        /// first successful Connect and then kept for the life of the form.
        /// </summary>
        private Thread timer_thread, serial_data_rx_thread;
        /// <summary>
        /// Lines appended to the calibration text box since it was last cleared. Beyond 5000 the
        /// box is emptied, and while it is under 15 the view always scrolls to the newest line.
        /// </summary>
        private int calibration_test_line_num = 0;
        /// <summary>
        /// Toggled by the temperature radio button. It gates the 500 ms temperature requests, the
        /// radio button's live label and the temperature column of the calibration CSV.
        /// </summary>
        private Boolean temperature_poll = false;
        /// <summary>
        /// Latest thresholds reported by the device. They are shown beside the calibration log on
        /// the presence tab.
        /// </summary>
        private float macro_threshold = 0;
        private float micro_threshold = 0;

        /// <summary>
        /// Sent unchanged as the payload of CMD_ID_BOOT_ENTER; nothing else reads it.
        /// </summary>
        Byte[] boot_pattern = { 0x6D, 0x2B, 0x11, 0x2E, 0xAA, 0x45, 0xEE, 0xCD, 0x64, 0xDB, 0x37, 0xFB, 0x50, 0x74, 0xF8, 0x8E };
        /// <summary>
        /// Shown in the status bar together with the text of the embedded version.txt resource.
        /// </summary>
        string sw_version = "1.5.0";

        /// <summary>
        /// Single tooltip reused for the signal-verification chart's cursor readout.
        /// </summary>
        ToolTip tooltip = new ToolTip();

        /// <summary>
        /// Read and written on the UI thread in command_handle and button_connect_Click, and on the
        /// flash thread, which sets FWUP_RECONNECT before requesting the version.
        /// </summary>
        connection_status connect_state = connection_status.DISCONNECTED;
        /// <summary>
        /// The app layout currently shown. form_app_update compares against it to detect a repeated
        /// selection.
        /// </summary>
        app_list current_app_select = app_list.APP_NULL;
        /// <summary>
        /// Points at one of the three dictionaries above. Every item-text lookup in the button and
        /// reply handlers goes through it, so switching it changes what each drop-down entry sends.
        /// </summary>
        Dictionary<item_list, config_item> current_config_item_list = new Dictionary<item_list, config_item>();

        /// <summary>
        /// Non-null only while the save-to-file box is checked. The checkbox handler creates and
        /// closes it, and calibration values are appended to it whenever it is set.
        /// </summary>
        StreamWriter calibration_data_file=null;

        /// <summary>
        /// Builds the designer layout, then adds the charts or the Unix sizing, loads the version
        /// text and applies the bootloader layout before any device is connected. It finally starts
        /// the temperature timer thread.
        /// </summary>
        public Form_config_tool()
        {
            InitializeComponent();

            // The charting controls are created and configured only off Unix. On Unix the chart
            // fields stay null, and every later chart access sits behind the same platform test.
            if(Environment.OSVersion.Platform != PlatformID.Unix)
            {
                chart_macro = new System.Windows.Forms.DataVisualization.Charting.Chart();
                chart_micro = new System.Windows.Forms.DataVisualization.Charting.Chart();
                chart_signal_verify = new System.Windows.Forms.DataVisualization.Charting.Chart();

                ((System.ComponentModel.ISupportInitialize)(this.chart_macro)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.chart_micro)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.chart_signal_verify)).BeginInit();

                // The charts fill the two calibration split panels and the signal verification
                // page. Those pages carry their plots only on platforms where charts exist.
                this.splitContainer1.Panel1.Controls.Add(this.chart_macro);
                this.splitContainer1.Panel2.Controls.Add(this.chart_micro);
                this.tabPage_signal_verification.Controls.Add(this.chart_signal_verify);

                // 
                // chart_macro
                // 
                this.chart_macro.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
                System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
                chartArea1.Name = "ChartArea1";
                this.chart_macro.ChartAreas.Add(chartArea1);
                this.chart_macro.Location = new System.Drawing.Point(3, 3);
                this.chart_macro.Name = "chart_macro";
                this.chart_macro.Size = new System.Drawing.Size(1176, 275);
                this.chart_macro.TabIndex = 0;
                this.chart_macro.Text = "Macro value";
                // 
                // Title1
                // 
                System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();
                title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                title1.Name = "Macro value";
                title1.Text = "Macro value";
                this.chart_macro.Titles.Add(title1);
                // 
                // chart_micro
                // 
                this.chart_micro.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
                System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea2 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
                chartArea2.Name = "ChartArea1";
                this.chart_micro.ChartAreas.Add(chartArea2);
                this.chart_micro.Location = new System.Drawing.Point(3, 3);
                this.chart_micro.Name = "chart_micro";
                this.chart_micro.Size = new System.Drawing.Size(1176, 275);
                this.chart_micro.TabIndex = 1;
                this.chart_micro.Text = "Micro value";
                // 
                // Title3
                // 
                System.Windows.Forms.DataVisualization.Charting.Title title3 = new System.Windows.Forms.DataVisualization.Charting.Title();
                title3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                title3.Name = "Micro value";
                title3.Text = "Micro value";
                this.chart_micro.Titles.Add(title3);
                // 
                // chart_signal_verify
                // 
                this.chart_signal_verify.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
                System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea3 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
                chartArea3.Name = "Range bin result";
                this.chart_signal_verify.ChartAreas.Add(chartArea3);
                this.chart_signal_verify.Location = new System.Drawing.Point(6, 6);
                this.chart_signal_verify.Name = "chart_signal_verify";
                this.chart_signal_verify.Size = new System.Drawing.Size(1182, 560);
                this.chart_signal_verify.TabIndex = 0;
                this.chart_signal_verify.Text = "Range bin";
                // 
                // Title4
                // 
                System.Windows.Forms.DataVisualization.Charting.Title title4 = new System.Windows.Forms.DataVisualization.Charting.Title();
                title4.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                title4.Name = "Range bin";
                title4.Text = "Range bin";
                this.chart_signal_verify.Titles.Add(title4);

                ((System.ComponentModel.ISupportInitialize)(this.chart_macro)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.chart_micro)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.chart_signal_verify)).EndInit();

                // 
                // chart_signal_verify
                // 
                this.chart_signal_verify.Series.Add("signal value");
                // The signal series is created once here; command_handle clears and refills its
                // points for each frame.
                this.chart_signal_verify.Series[0].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
                this.chart_signal_verify.Series[0].BorderWidth = 2;
                // The hover readout is wired only when the chart exists, so
                // ChartSignalVerifyMouseMove never runs on Unix.
                this.chart_signal_verify.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ChartSignalVerifyMouseMove);
                // The range axis starts at 0 m with a 0.5 m interval, matching x values that
                // command_handle computes as bin index times bin length.
                this.chart_signal_verify.ChartAreas[0].AxisX.Minimum = 0;
                this.chart_signal_verify.ChartAreas[0].AxisX.Interval = 0.5;
                this.chart_signal_verify.ChartAreas[0].AxisX.Title = "Range (m)";
                this.chart_signal_verify.ChartAreas[0].AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 12);
                this.chart_signal_verify.ChartAreas[0].AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
                this.chart_signal_verify.ChartAreas[0].AxisY.Title = "Signal level (dB)";
                this.chart_signal_verify.ChartAreas[0].AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 12);
                this.chart_signal_verify.ChartAreas[0].AxisY.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
                // Smart labels let the peak's value label sit outside the plot area and move right
                // instead of overlapping its marker.
                this.chart_signal_verify.Series[0].SmartLabelStyle.AllowOutsidePlotArea = System.Windows.Forms.DataVisualization.Charting.LabelOutsidePlotAreaStyle.Yes;
                this.chart_signal_verify.Series[0].SmartLabelStyle.IsMarkerOverlappingAllowed = false;
                this.chart_signal_verify.Series[0].SmartLabelStyle.MovingDirection = System.Windows.Forms.DataVisualization.Charting.LabelAlignmentStyles.Right;
            }
            else
            {
                // On Unix the in/out count labels get a smaller font and fixed positions instead
                // of the designer's larger setting.
                label_in_count.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                label_in_count.Location = new System.Drawing.Point(266, 17);
                label_in_count.Size = new System.Drawing.Size(125, 39);
                label_out_count.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                label_out_count.Location = new System.Drawing.Point(552, 17);
                label_out_count.Size = new System.Drawing.Size(125, 39);

                //full screen for Linux
                WindowState = FormWindowState.Maximized;
            }

            // Fixing the culture to en-US makes float.Parse and ToString use a dot decimal
            // separator. Parameter presets such as "1.66", typed values and the CSV output depend
            // on this.
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");

            string version_txt = string.Empty;
            // Single throws unless exactly one embedded resource name ends with version.txt, so
            // the form cannot be built without that resource.
            string resourceName = Assembly.GetExecutingAssembly().GetManifestResourceNames().Single(str => str.EndsWith("version.txt"));

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                // Newlines are stripped so the text fits inside the parentheses of the status-bar
                // version string.
                version_txt = reader.ReadToEnd().Replace("\n",string.Empty);
            }

            // Starts in the bootloader layout: only the version item and no app pages until a
            // device reports otherwise.
            form_app_update(app_list.APP_BOOTLOADER);
            // Lays out the counter panel to match the designer's default of ceiling mounting.
            update_counter_config_panel();
            // Sizes the window for whichever tab is selected at start.
            tab_form_size_update();

            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                toolStripStatusLabel_version.Font = new System.Drawing.Font("Segoe UI", 7F);
                
            }
            toolStripStatusLabel_version.Text = "Ver: " + sw_version + " (" + version_txt + ")";
            toolStripStatusLabel_status.Text = "Please connect device";
            label_time.Text = "---";
            label_event.Text = "---";
            label_distance.Text = "---";
            // The tabs stay disabled until Connect succeeds, so no request can be sent without an
            // open port.
            tabControl_main.Enabled = false;
            textBox_ptest_result.Visible = false;
            label_ptest_result.Visible = false;
            // Fills the port list; the first port found is preselected if there is any.
            comport_update();
            if (comboBox_comport.Items.Count > 0)
                comboBox_comport.SelectedIndex = 0;
            // Lets the item drop-down show up to 15 entries before it scrolls.
            comboBox_item.DropDownHeight = comboBox_item.ItemHeight * 15;
            label_in_count.Text = "0";
            label_out_count.Text = "0";

            // FormClosing stops the flash and timer threads and drains the port. FormClosed, wired
            // in InitializeComponent, stops the receive thread.
            this.FormClosing += new FormClosingEventHandler(Form_Closing); 

            // The temperature timer starts with the form and runs until Form_Closing aborts it.
            timer_thread = new Thread(()=> { timer_event(); });
            timer_thread.Start();
        }

     

        /// <summary>
        /// Bytewise CRC-16 over the first src_data_length bytes, seeded with 0xFFFF. send_command
        /// and serial_data_process both run it over header plus payload, so sender and receiver
        /// agree. With a length of 0 it returns 0xFFFF unchanged.
        /// </summary>
        UInt16 crc16(Byte[] src_data, int src_data_length)
        {
            UInt16 crc_value = 0XFFFF;
            UInt16 src_value;
            /* polynomial: x^16 + x^12 + x^5 +1(0x1021)*/
            for (int i = 0; i < src_data_length; i++)
            {
                // Swap the running CRC's high and low bytes before mixing in the next data byte.
                crc_value = (UInt16)(((crc_value >> 8) & 0xFF) | ((crc_value << 8) & 0xFF00));
                src_value = (UInt16)(src_data[i] & 0xFF);
                crc_value ^= src_value;

                // These three shift-and-xor steps fold the polynomial terms into the value without
                // a lookup table.
                crc_value ^= (UInt16)(((crc_value & 0xff) >> 4) & 0xFFFF);
                crc_value ^= (UInt16)((crc_value << 12) & 0xFFFF);
                crc_value ^= (UInt16)(((crc_value & 0xff) << 5) & 0xFFFF);
            }
            return crc_value;
        }

        /// <summary>
        /// Handles one verified frame on the receive thread. src_data is the whole frame and length
        /// its payload size, which serial_data_process only passes when above zero. It first stores
        /// ack or payload fields for code waiting on the flash thread. It then marshals display
        /// work to the UI thread with Invoke, choosing handlers by selected tab and then by
        /// command. An acknowledged reset ends with the port being reopened.
        /// </summary>
        private void command_handle(Byte[] src_data, int length)
        {
            // Offset 1 of the frame is the command byte; the payload starts at offset 4, after the
            // two length bytes.
            int command_id = src_data[1];
            // Set inside the Invoke delegate. Invoke waits for the delegate to finish, so the
            // value is settled by the time it is tested after the try block.
            bool reset_triggered = false;

            try
            {
                // ACK payload: byte 0 is the acknowledged command and byte 1 its result. An ACK
                // shorter than two bytes falls to the else branch and is stored like any other
                // payload.
                if ((command_id == (int)command_list.CMD_ID_ACK) && (length >= 2))
                {
                    ack_command = src_data[4];
                    ack_result = src_data[5];
                }
                else
                {
                    if (length > 0)
                    {
                        // A fresh array each time, sized to the payload, so a reader still holding
                        // the previous one keeps its contents.
                        recv_payload = new byte[length];
                        Array.Copy(src_data, 4, recv_payload, 0, length);
                    }
                }
                // These fields are all written before ack_received is raised. The flash thread,
                // which waits on that flag, therefore finds them filled when it sees it.
                recv_command = command_id;
                ack_received = true;
                // All control updates below run on the UI thread. An exception thrown inside the
                // delegate is rethrown by Invoke and lands in the catch below, which shows Error.
                Invoke(new Action(() => {


                    //auto detect app
                    if (connect_state != connection_status.NORMAL)
                    {
                        // Only a version reply settles the app. Text containing either bootloader
                        // marker selects the bootloader layout, text containing Counter selects
                        // the counter app, and anything else selects presence.
                        if (command_id == (int)command_list.CMD_ID_VERSION)
                        {
                            var payload_str = Encoding.UTF8.GetString(recv_payload, 0, recv_payload.Length);
                            if (payload_str.Contains("IFXBOOT") || payload_str.Contains("comlib"))
                            {
                                form_app_update(app_list.APP_BOOTLOADER);
                            }
                            else if (payload_str.Contains("Counter"))
                            {
                                form_app_update(app_list.APP_COUNTER);
                            }
                            else
                            {
                                form_app_update(app_list.APP_PRESENCE);
                            }
                            // After a firmware update this version reply only has to pick the
                            // layout, so the return keeps it out of the per-tab display below.
                            // After an ordinary connect the same reply falls through and is shown.
                            if(connect_state == connection_status.FWUP_RECONNECT)
                            {
                                connect_state = connection_status.NORMAL;
                                return; //skip next check
                            }
                            else
                            {
                                connect_state = connection_status.NORMAL;
                            }
                        }  
                    }




                    //presence app
                    if (tabControl_main.SelectedTab == tabPage_presence_event)
                    {
                        // Presence tab: event displays and threshold replies. Other commands reach
                        // only the shared handling further down.
                        switch (command_id)
                        {
                            case (int)command_list.CMD_ID_VERSION:
                                comboBox_param.Enabled = true;
                                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
                                if (tabControl_main.SelectedTab != tabPage_fw_update)
                                    comboBox_param.Text = Encoding.UTF8.GetString(recv_payload, 0, length);
                                toolStripStatusLabel_status.Text = "Get version success";
                                break;
                            case (int)command_list.CMD_ID_IN_EVENT:
                                {

                                    // IN payload is an 8-byte millisecond timestamp, then distance
                                    // and accuracy as floats. For example, 12340 ms, 2.0 m and
                                    // 0.25 m show as 12.34 and 1.75 - 2.25.
                                    if (length >= 16)
                                    {
                                        UInt64 event_time = BitConverter.ToUInt64(recv_payload, 0);

                                        float distance = BitConverter.ToSingle(recv_payload, 8);
                                        float accuracy = BitConverter.ToSingle(recv_payload, 12);
                                        label_time.Text = string.Format("{0:0.00}", event_time / 1000.0);
                                        label_distance.Text = string.Format("{0:0.00} - {1:0.00}", distance - accuracy, distance + accuracy);
                                        label_event.Text = "IN";
                                        label_event.ForeColor = Color.Red;
                                    }
                                    break;
                                }
                            case (int)command_list.CMD_ID_OUT_EVENT:
                                {
                                    // OUT carries only the timestamp, so the distance field shows
                                    // dashes.
                                    if (length >= 8)
                                    {
                                        UInt64 event_time = BitConverter.ToUInt64(recv_payload, 0);
                                        label_time.Text = string.Format("{0:0.00}", event_time / 1000.0);
                                        label_distance.Text = "---";
                                        label_event.Text = "OUT";
                                        label_event.ForeColor = Color.Green;
                                    }
                                    break;
                                }
                            // Stored without display here; the calibration log labels further down
                            // read them.
                            case (int)command_list.CMD_ID_MACRO_THRESHOLD:
                                if (length >= 4)
                                {
                                    macro_threshold = BitConverter.ToSingle(recv_payload, 0);
                                }
                                break;
                            case (int)command_list.CMD_ID_MICRO_THRESHOLD:
                                if (length >= 4)
                                {
                                    micro_threshold = BitConverter.ToSingle(recv_payload, 0);
                                }
                                break;
                            default:
                                //nothing to do in presence app
                                break;
                        }
                    }
                    //end of presence app

                    //presence cal app
                    else if (tabControl_main.SelectedTab == tabPage_presence_calibrate)
                    {
                        // Calibration tab: only the presence state label changes. Its text is also
                        // the presence column written to the CSV.
                        switch (command_id)
                        {
                            case (int)command_list.CMD_ID_IN_EVENT:
                                {
                                    if (length >= 16)
                                    {
                                        label_presence_event_cal.Text = "IN";
                                        label_presence_event_cal.ForeColor = Color.Red;
                                    }
                                    break;
                                }
                            case (int)command_list.CMD_ID_OUT_EVENT:
                                {
                                    if (length >= 8)
                                    {
                                        label_presence_event_cal.Text = "OUT";
                                        label_presence_event_cal.ForeColor = Color.Green;
                                    }
                                    break;
                                }
                            default:
                                //nothing to do in presence cal app
                                break;
                        }
                    }
                    //end of presence cal app

                    //counter app
                    else if (tabControl_main.SelectedTab == tabPage_counter_event)
                    {
                        // Counter tab: ACKs report which setting succeeded, and parameter replies
                        // move the matching controls.
                        switch (command_id)
                        {
                            case (int)command_list.CMD_ID_VERSION:
                                comboBox_param.Enabled = true;
                                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
                                if (tabControl_main.SelectedTab != tabPage_fw_update)
                                    comboBox_param.Text = Encoding.UTF8.GetString(recv_payload, 0, length);
                                toolStripStatusLabel_status.Text = "Get version success";
                                break;
                            case (int)command_list.CMD_ID_ACK:
                                {
                                    if (length >= 2)
                                    {
                                        // Result 1 means the setting was applied. Any other result
                                        // shows Set fail, whatever the acknowledged command.
                                        if (ack_result == 1)
                                        {
                                            if (ack_command == (int)command_list.CMD_ID_COUNTER_ENTRANCE_WIDTH)
                                            {
                                                toolStripStatusLabel_status.Text = "Set entrance width success";
                                            }
                                            else if (ack_command == (int)command_list.CMD_ID_COUNTER_ORIENTATION)
                                            {
                                                toolStripStatusLabel_status.Text = "Set orientation success";
                                            }
                                            else if (ack_command == (int)command_list.CMD_ID_COUNTER_INOUT_REVERSE)
                                            {
                                                toolStripStatusLabel_status.Text = "Set reverse success";
                                            }
                                            else if (ack_command == (int)command_list.CMD_ID_COUNTER_SENSOR_POSITION)
                                            {
                                                toolStripStatusLabel_status.Text = "Set sensor position success";
                                            }
                                            else if (ack_command == (int)command_list.CMD_ID_COUNTER_CEILING_HEIGHT)
                                            {
                                                toolStripStatusLabel_status.Text = "Set ceiling height success";
                                            }
                                            else if (ack_command == (int)command_list.CMD_ID_COUNTER_MIN_PERSON_HEIGHT)
                                            {
                                                toolStripStatusLabel_status.Text = "Set min person height success";
                                            }
                                            else if (ack_command == (int)command_list.CMD_ID_COUNTER_TRAFFIC_LIGHT_ZONE)
                                            {
                                                toolStripStatusLabel_status.Text = "Set traffic light zone success";
                                            }
                                            else if (ack_command == (int)command_list.CMD_ID_COUNTER_SENSITIVITY)
                                            {
                                                toolStripStatusLabel_status.Text = "Set sensitivity success";
                                            }
                                            else if (ack_command == (int)command_list.CMD_ID_COUNTER_INOUT_COUNT)
                                            {
                                                // An acknowledged count reset clears the totals
                                                // locally instead of waiting for a new count frame.
                                                label_in_count.Text = "0";
                                                label_out_count.Text = "0";
                                                toolStripStatusLabel_status.Text = "Reset count success";
                                            }
                                        }
                                        else
                                            toolStripStatusLabel_status.Text = "Set fail";
                                    }
                                    break;
                                }
                            // Two little-endian 32-bit totals: in at offset 0, out at offset 4.
                            case (int)command_list.CMD_ID_COUNTER_INOUT_COUNT:
                                {
                                    if (length >= 8)
                                    {
                                        label_in_count.Text = BitConverter.ToInt32(recv_payload, 0).ToString();
                                        label_out_count.Text = BitConverter.ToInt32(recv_payload, 4).ToString();
                                    }
                                    break;
                                }
                            case (int)command_list.CMD_ID_COUNTER_ENTRANCE_WIDTH:
                                {
                                    if (length >= 4)
                                    {
                                        float entrance_width = BitConverter.ToSingle(recv_payload, 0);
                                        // Values outside the accepted range are ignored. In range,
                                        // metres are scaled by 10 to the track bar's tenth-metre
                                        // steps, so 1.6 m sets the bar to 16; Convert.ToInt32
                                        // rounds to the nearest step, and the bar stops at its
                                        // minimum.
                                        if ((entrance_width >= 0.5f) && (entrance_width <= 3.0f))
                                        {
                                            label_entrance_width.Text = string.Format("{0:0.0}", entrance_width);
                                            trackBar_entrance_width.Value = Math.Max(trackBar_entrance_width.Minimum, Convert.ToInt32(entrance_width * 10.0f));
                                        }
                                    }
                                    break;
                                }
                            case (int)command_list.CMD_ID_COUNTER_ORIENTATION:
                                {
                                    if (length >= 1)
                                    {
                                        // Payload 0 selects portrait and any other value
                                        // landscape. When this changes which button is checked,
                                        // that button's CheckedChanged handler sends the
                                        // orientation back to the device.
                                        if (recv_payload[0] == 0)
                                        {
                                            radioButton_orientation_portrait.Checked = true;
                                        }
                                        else
                                        {
                                            radioButton_orientation_landscape.Checked = true;
                                        }
                                    }
                                    break;
                                }
                            case (int)command_list.CMD_ID_COUNTER_INOUT_REVERSE:
                                {
                                    if (length >= 1)
                                    {
                                        // Any nonzero byte means reversed. A change of Checked
                                        // here raises CheckedChanged, whose handler sends the
                                        // reverse setting back to the device.
                                        if (recv_payload[0] > 0)
                                        {
                                            checkBox_reverse.Checked = true;
                                        }
                                        else
                                        {
                                            checkBox_reverse.Checked = false;
                                        }
                                    }
                                    break;
                                }
                            case (int)command_list.CMD_ID_COUNTER_SENSOR_POSITION:
                                {
                                    if (length >= 1)
                                    {
                                        // Position radios send from MouseClick, not
                                        // CheckedChanged, so setting Checked here sends nothing.
                                        // The panel still has to be rebuilt, hence the direct call
                                        // to update_counter_config_panel.
                                        if (recv_payload[0] == 0)
                                        {
                                            radioButton_position_ceiling.Checked = true;
                                        }
                                        else
                                        {
                                            radioButton_position_side.Checked = true;
                                        }
                                        update_counter_config_panel();
                                    }
                                    break;
                                }
                            case (int)command_list.CMD_ID_COUNTER_CEILING_HEIGHT:
                                {
                                    if (length >= 4)
                                    {
                                        // Accepted from 0.5 to 3.0 m, but the bar's minimum is 8.
                                        // For example, 0.6 m gives 6, which is raised to 8 while
                                        // the label still reads 0.6.
                                        float ceiling_height = BitConverter.ToSingle(recv_payload, 0);
                                        if ((ceiling_height >= 0.5f) && (ceiling_height <= 3.0f))
                                        {
                                            label_ceiling_height.Text = string.Format("{0:0.0}",ceiling_height);
                                            trackBar_ceiling_height.Value = Math.Max(trackBar_ceiling_height.Minimum, Convert.ToInt32(ceiling_height * 10.0f));
                                        }
                                    }
                                    break;
                                }
                            case (int)command_list.CMD_ID_COUNTER_MIN_PERSON_HEIGHT:
                                {
                                    if (length >= 4)
                                    {
                                        float person_height = BitConverter.ToSingle(recv_payload, 0);
                                        // The range 0.5 to 2.0 m maps to steps 5 to 20, inside the
                                        // bar's 0 to 20, so no clamp is needed; 1.2 m sets 12.
                                        if ((person_height >= 0.5f) && (person_height <= 2.0f))
                                        {
                                            label_min_person_height.Text = string.Format("{0:0.0}", person_height);
                                            trackBar_min_person_height.Value = Convert.ToInt32(person_height * 10.0f);
                                        }
                                    }
                                    break;
                                }
                            case (int)command_list.CMD_ID_COUNTER_TRAFFIC_LIGHT_ZONE:
                                {
                                    if (length >= 4)
                                    {
                                        float traffic_zone = BitConverter.ToSingle(recv_payload, 0);
                                        // Values 0.0 to 1.0 become bar steps 0 to 10, so 0.3 sets
                                        // 3.
                                        if ((traffic_zone >= 0.0f) && (traffic_zone <= 1.0f))
                                        {
                                            label_traffic_light_zone.Text = string.Format("{0:0.0}", traffic_zone);
                                            trackBar_traffic_light_zone.Value = Convert.ToInt32(traffic_zone * 10.0f);
                                        }
                                    }
                                    break;
                                }
                            case (int)command_list.CMD_ID_COUNTER_SENSITIVITY:
                                {
                                    if (length >= 4)
                                    {
                                        float sensitivity = BitConverter.ToSingle(recv_payload, 0);
                                        // Same 0..1 to 0..10 scaling as the traffic zone.
                                        if ((sensitivity >= 0.0f) && (sensitivity <= 1.0f))
                                        {
                                            label_counter_sensitivity.Text = string.Format("{0:0.0}", sensitivity);
                                            trackBar_counter_sensitivity.Value = Convert.ToInt32(sensitivity * 10.0f);
                                        }
                                    }
                                    break;
                                }
                            default:   //nothing to do in counter app
                                {
                                    break;
                                }

                        }
                    }
                    //end of counter app

                    //common fuction
                    else if ((tabControl_main.SelectedTab == tabPage_config)||
                            ((tabControl_main.SelectedTab == tabPage_fw_update) && (command_id != (int)command_list.CMD_ID_ACK)))
                    {
                        // Config tab replies, plus non-ACK replies while on the firmware tab. ACKs
                        // there are left to the flash thread, which reads ack_command and
                        // ack_result itself.
                        switch (command_id)
                        {
                            case (int)command_list.CMD_ID_VERSION:
                                comboBox_param.Enabled = true;
                                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
                                if(tabControl_main.SelectedTab != tabPage_fw_update)
                                    comboBox_param.Text = Encoding.UTF8.GetString(recv_payload, 0, length);
                                toolStripStatusLabel_status.Text = "Get version success";
                                break;
                            case (int)command_list.CMD_ID_ACK:
                                if ((length >= 2) && (tabControl_main.SelectedTab != tabPage_fw_update))
                                {
                                    // For self-test the ACK result is the test outcome rather than
                                    // a confirmation that a setting was applied.
                                    if (item_isequal(comboBox_item.Text, item_list.SELF_TEST))
                                    {
                                        if (ack_result == 1)
                                            toolStripStatusLabel_status.Text = "Test pass";
                                        else
                                            toolStripStatusLabel_status.Text = "Test fail";
                                    }
                                    else
                                    {
                                        if (ack_result == 1)
                                        {
                                            toolStripStatusLabel_status.Text = "Set success";
                                            // A successful sleep ACK arms the zero-byte prefix in
                                            // send_command. A successful reset ACK sets the flag
                                            // that triggers the port reopen after Invoke returns.
                                            if (ack_command == (int)command_list.CMD_ID_SLEEP_MODE)
                                            {
                                                sleep_entered = true;
                                            }
                                            else if (ack_command == (int)command_list.CMD_ID_RESET)
                                            {
                                                reset_triggered = true;
                                            }
                                        }
                                        else
                                            toolStripStatusLabel_status.Text = "Set fail";
                                    }
                                }
                                break;
                            case (int)command_list.CMD_ID_MAX_RANGE:
                                if (length >= 4)
                                {
                                    // Float replies are shown with two decimals, so 1.666 reads
                                    // 1.67 in the parameter box.
                                    comboBox_param.Text = BitConverter.ToSingle(recv_payload, 0).ToString("0.00");
                                    toolStripStatusLabel_status.Text = "Get max range success";
                                }
                                break;
                            case (int)command_list.CMD_ID_SENSITIVITY:
                                if (length >= 1)
                                {
                                    // Level 4 has no preset name. A fifth Customize entry is added
                                    // once, while the list still holds the four presets. An index
                                    // past the end of the list throws and ends as Error.
                                    if (recv_payload[0] == 4)
                                    {
                                        if(comboBox_param.Items.Count == 4)
                                            comboBox_param.Items.Add("Customize");
                                    }
                                    comboBox_param.SelectedIndex = recv_payload[0];
                                    toolStripStatusLabel_status.Text = "Get sensitivity success";
                                }
                                break;
                            case (int)command_list.CMD_ID_STATUS_CTRL:
                                if (length >= 1)
                                {
                                    // The reply byte is used directly as the off/on index.
                                    comboBox_param.SelectedIndex = recv_payload[0];
                                    toolStripStatusLabel_status.Text = "Get event control success";
                                }
                                break;
                            case (int)command_list.CMD_ID_MIN_RANGE:
                                if (length >= 4)
                                {
                                    comboBox_param.Text = BitConverter.ToSingle(recv_payload, 0).ToString("0.00");
                                    toolStripStatusLabel_status.Text = "Get min range success";
                                }
                                break;
                            case (int)command_list.CMD_ID_MACRO_THRESHOLD:
                                if (length >= 4)
                                {
                                    macro_threshold = BitConverter.ToSingle(recv_payload, 0);
                                    comboBox_param.Text = macro_threshold.ToString("0.00");
                                    // Threshold replies also arrive while on the firmware tab; the
                                    // status line changes only on Config.
                                    if(tabControl_main.SelectedTab == tabPage_config)
                                        toolStripStatusLabel_status.Text = "Get macro threshold success";
                                }
                                break;
                            case (int)command_list.CMD_ID_MICRO_THRESHOLD:
                                if (length >= 4)
                                {
                                    micro_threshold = BitConverter.ToSingle(recv_payload, 0);
                                    comboBox_param.Text = micro_threshold.ToString("0.00");
                                    if (tabControl_main.SelectedTab == tabPage_config)
                                        toolStripStatusLabel_status.Text = "Get micro threshold success";
                                }
                                break;
                            case (int)command_list.CMD_ID_MACRO_VALID:
                                if (length >= 4)
                                {
                                    comboBox_param.Text = BitConverter.ToSingle(recv_payload, 0).ToString("0.00");
                                    toolStripStatusLabel_status.Text = "Get macro valid success";
                                }
                                break;
                            case (int)command_list.CMD_ID_MICRO_VALID:
                                if (length >= 4)
                                {
                                    comboBox_param.Text = BitConverter.ToSingle(recv_payload, 0).ToString("0.00");
                                    toolStripStatusLabel_status.Text = "Get micro valid success";
                                }
                                break;
                            case (int)command_list.CMD_ID_MACRO_TRIG_RANGE:
                                if (length >= 1)
                                {
                                    // Single-byte values are shown as decimal text. Set sends them
                                    // back as two bytes.
                                    comboBox_param.Text = recv_payload[0].ToString();
                                    toolStripStatusLabel_status.Text = "Get macro trigger range success";
                                }
                                break;
                            case (int)command_list.CMD_ID_MACRO_TRIG_DELAY:
                                if (length >= 1)
                                {
                                    comboBox_param.Text = recv_payload[0].ToString();
                                    toolStripStatusLabel_status.Text = "Get macro trigger delay success";
                                }
                                break;
                            case (int)command_list.CMD_ID_PRESENCE_CHIRP_PER_FRAME:
                                if (length >= 1)
                                {
                                    comboBox_param.Text = recv_payload[0].ToString();
                                    toolStripStatusLabel_status.Text = "Get chirp per frame success";
                                }
                                break;
                            case (int)command_list.CMD_ID_DETECT_MODE:
                                if (length > 0)
                                {
                                    // Indexes the four detect-mode names in set_item_changed's
                                    // order.
                                    comboBox_param.SelectedIndex = recv_payload[0];
                                    toolStripStatusLabel_status.Text = "Get detect mode success";
                                }
                                break;
                            case (int)command_list.CMD_ID_MCU_UNIQUEID:
                                if (length >= 8)
                                {
                                    // Bytes are shown as hex with the separators removed, so 01 A2
                                    // becomes 01A2. At least 8 bytes are required.
                                    comboBox_param.Text = BitConverter.ToString(recv_payload, 0, length).Replace("-", string.Empty);
                                    toolStripStatusLabel_status.Text = "Get unique ID success";
                                }
                                break;
                            case (int)command_list.CMD_ID_COUNTER_GPIO_MODE:
                                // Only 0 or 1 change the selection. Other values leave the current
                                // choice, while the status still reports success.
                                if (recv_payload[0] <= 1)
                                {
                                    comboBox_param.SelectedIndex = recv_payload[0];
                                }
                                toolStripStatusLabel_status.Text = "Get GPIO mode success";
                                break;
                            // Each 4 bytes is a float. Values are joined with ", " and the
                            // trailing separator is removed, so an 8-byte payload of 1.5 and 2
                            // shows "1.5, 2". Bytes after the last full group of four are ignored.
                            case (int)command_list.CMD_ID_PRODUCTION_TEST:
                                toolStripStatusLabel_status.Text = "Production test result received";
                                textBox_ptest_result.Text = string.Empty;
                                if(length >= 4)
                                {
                                    var pos = 0;
                                    for (var index = 0; index < (length / 4); index++)
                                    {
                                        textBox_ptest_result.Text += (BitConverter.ToSingle(recv_payload, pos).ToString()+", ");
                                        pos += 4;
                                    }
                                    textBox_ptest_result.Text = textBox_ptest_result.Text.Remove(textBox_ptest_result.Text.Length - 2);
                                }
                                break;
                        }
                    }



                    //common function
                    if (command_id == (int)command_list.CMD_ID_IN_EVENT || command_id == (int)command_list.CMD_ID_OUT_EVENT)
                    {
                        // The shared handling below runs whatever tab is selected. IN/OUT events
                        // are shown raw in the event box and, when Get presence event is the
                        // selected item, in the ack box too.
                        textBox_event.Text = BitConverter.ToString(src_data).Replace("-", " ");
                        if (item_isequal(comboBox_item.Text, item_list.GET_PRESENCE_EVENT))
                        {
                            textBox_ack.Text = BitConverter.ToString(src_data).Replace("-", " ");
                            toolStripStatusLabel_status.Text = "Presence event received";
                        }
                    }
                    //counter verify
                    else if (command_id == (int)command_list.CMD_ID_COUNTER_EVENT)
                    {
                        // Counter-event layout: bytes 0 to 7 are not read here, byte 8 is the
                        // event type, and the in and out totals follow as 32-bit integers at 9 and
                        // 13. At least 17 bytes are needed.
                        if (length >= 17)
                        {
                            if ((recv_payload[8] == (int)counter_event_list.COUNTER_EVENT_IN) || (recv_payload[8] == (int)counter_event_list.COUNTER_EVENT_OUT))
                            {
                                label_in_count.Text = BitConverter.ToInt32(recv_payload, 9).ToString();
                                label_out_count.Text = BitConverter.ToInt32(recv_payload, 13).ToString();
                            }
                            else if (recv_payload[8] == (int)counter_event_list.COUNTER_EVENT_OCCUPIED)
                            {
                                pictureBox_count_image.Image = Resources.Stop;
                            }
                            else if (recv_payload[8] == (int)counter_event_list.COUNTER_EVENT_FREE)
                            {
                                pictureBox_count_image.Image = Resources.Go;
                            }
                        }
                    }
                    else if (command_id == (int)command_list.CMD_ID_TEMPERATURE)
                    {
                        if (length >= 4)
                        {
                            // Stored on every reply so the CSV has a current value. The radio
                            // label updates only while polling, and the config fields only when
                            // Temperature is the selected item.
                            current_temperature = BitConverter.ToSingle(recv_payload, 0); 
                            if (temperature_poll)
                            {
                                radioButton_temperature.Text = string.Format("Temperature: {0}°C", current_temperature.ToString("0.00"));
                            }
                            if (item_isequal(comboBox_item.Text, item_list.TEMPERATURE))
                            {
                                textBox_ack.Text = BitConverter.ToString(src_data).Replace("-", " ");
                                comboBox_param.Text = current_temperature.ToString("0.00");
                                toolStripStatusLabel_status.Text = "Get temperature success";
                            }
                        }
                    }
                    //cal app send out message
                    else if (command_id == (int)command_list.CMD_ID_CALIBRATE_VAL)
                    {
                        // Upper bound for both the calibration text lines and the number of chart
                        // points.
                        int text_num_max = 5000;
                        // The first calibration value brings the calibration tab back at position
                        // 2 if it was removed. This is skipped on Unix, where the page has no
                        // charts.
                        if ((Environment.OSVersion.Platform != PlatformID.Unix) && (!tabControl_main.Controls.Contains(tabPage_presence_calibrate)))
                            tabControl_main.TabPages.Insert(2, tabPage_presence_calibrate);
                            
                        if (tabControl_main.SelectedTab == tabPage_presence_event)
                        {
                            // The text box is emptied once it holds more than 5000 lines, so it
                            // cannot grow without limit.
                            if (calibration_test_line_num > text_num_max)
                            {
                                calibration_test_line_num = 0;
                                richTextBox_calibrate.Text = string.Empty;
                            }

                            label_calibrate.Visible = true;
                            richTextBox_calibrate.Visible = true;

                            label_macro_threshold.Visible = true;
                            label_micro_threshold.Visible = true;
                            button_copy_calibrate_log.Visible = true;

                            // The thresholds come from the replies requested when the presence tab
                            // was opened.
                            label_macro_threshold.Text = string.Format("Macro threshold: {0:0.00}", macro_threshold);
                            label_micro_threshold.Text = string.Format("Micro threshold: {0:0.00}", micro_threshold);
                            richTextBox_calibrate.Text += Encoding.ASCII.GetString(recv_payload, 0, length) + "\r\n";
                            

                            calibration_test_line_num++;

                            //scrolling judgement for windows
                            Point pt = new Point(richTextBox_calibrate.Width, richTextBox_calibrate.Height);
                            // The character under the box's bottom-right corner is the last
                            // visible one. If it is the final character, the view is at the end
                            // and follows new lines. Otherwise the user has scrolled up and the
                            // view is left alone.
                            int last_index = richTextBox_calibrate.GetCharIndexFromPosition(pt);

                            // On Unix the view always follows new text.
                            if (Environment.OSVersion.Platform == PlatformID.Unix)
                            {
                                richTextBox_calibrate.SelectionStart = richTextBox_calibrate.Text.Length;
                                richTextBox_calibrate.ScrollToCaret();
                            }
                            else
                            {
                                //if display text on buttom or offen displays, scroll it
                                if ((richTextBox_calibrate.TextLength - 1 == last_index) ||
                                    (calibration_test_line_num < 15))
                                {
                                    richTextBox_calibrate.SelectionStart = richTextBox_calibrate.Text.Length;
                                    richTextBox_calibrate.ScrollToCaret();
                                }
                            }
                            //End scrolling judgement code
                        }
                        else if ((Environment.OSVersion.Platform != PlatformID.Unix) && (tabControl_main.SelectedTab == tabPage_presence_calibrate))
                        {
                            // tab_changed clears both series when the calibration tab is entered,
                            // so they are created again here on the first value after that.
                            if (chart_macro.Series.Count == 0)
                            {
                                chart_macro.Series.Add("macro value");
                                chart_macro.Series[0].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
                                chart_macro.Series[0].BorderWidth = 2;
                            }

                            if (chart_micro.Series.Count == 0)
                            {
                                chart_micro.Series.Add("macro value");
                                chart_micro.Series[0].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
                                chart_micro.Series[0].BorderWidth = 2;
                            }

                            // A rolling window: once 5000 points are held, the oldest point is
                            // removed and the axis ranges recomputed before the new one is added.
                            if (chart_micro.Series[0].Points.Count >= text_num_max)
                            {
                                chart_micro.Series[0].Points.RemoveAt(0);
                                chart_micro.ResetAutoValues();
                            }

                            if (chart_macro.Series[0].Points.Count >= text_num_max)
                            {
                                chart_macro.Series[0].Points.RemoveAt(0);
                                chart_macro.ResetAutoValues();
                            }

                            // The message is split on commas. A part containing macro or micro
                            // yields its first run of digits and dots, so "macro: 12.5" gives
                            // 12.5. A part with the keyword but no digits makes ElementAt throw,
                            // which ends as Error.
                            string logs_text = Encoding.ASCII.GetString(recv_payload, 0, length);
                            string[] logs = logs_text.Split(',');
                            // -1 marks a value absent from this message; the CSV writes an empty
                            // field for it.
                            float macro_val = -1;
                            float micro_val = -1;

                            foreach (string log in logs)
                            {
                                if (log.Contains("macro"))
                                {
                                    float val;
                                    if (float.TryParse(Regex.Split(log, @"[^0-9\.]+").Where(w => !string.IsNullOrEmpty(w)).ElementAt(0), out val))
                                    {
                                        chart_macro.Series[0].Points.Add(val);
                                        macro_val = val;

                                    }
                                }
                                else if (log.Contains("micro"))
                                {
                                    float val;
                                    if (float.TryParse(Regex.Split(log, @"[^0-9\.]+").Where(w => !string.IsNullOrEmpty(w)).ElementAt(0), out val))
                                    {
                                        chart_micro.Series[0].Points.Add(val);
                                        micro_val = val;
                                    }
                                }
                            }

                            //open file to save all logs
                            if (calibration_data_file != null)
                            {
                                // One CSV row per message: time to hundredths of a second, macro,
                                // micro, the presence label text, and temperature while polling.
                                // Flush makes each row reach the file as soon as it is written.
                                calibration_data_file.Write(string.Format("{0:dd/MM/yyyy HH:mm:ss.ff}, ", DateTime.Now));
                                if(macro_val >= 0)
                                    calibration_data_file.Write(macro_val.ToString());
                                calibration_data_file.Write(", ");
                                if (micro_val >= 0)
                                    calibration_data_file.Write(micro_val.ToString());
                                calibration_data_file.Write(string.Format(", {0}", label_presence_event_cal.Text));
                                if(temperature_poll)
                                    calibration_data_file.Write(string.Format(", {0}", current_temperature.ToString("0.00")));
                                calibration_data_file.Write("\r\n");

                                calibration_data_file.Flush();
                            }
                        }
                    }
                    else if (command_id == (int)command_list.CMD_ID_SIGNAL_VERIFY_VAL)
                    {
                        // As with calibration, the first frame restores the signal verification
                        // tab on platforms that have charts.
                        if ((Environment.OSVersion.Platform != PlatformID.Unix) && (!tabControl_main.Controls.Contains(tabPage_signal_verification)))
                            tabControl_main.TabPages.Insert(2, tabPage_signal_verification);
                        if ((Environment.OSVersion.Platform != PlatformID.Unix) && (tabControl_main.SelectedTab == tabPage_signal_verification))
                        {
                            //get range bin length
                            float range_bin_length = BitConverter.ToSingle(recv_payload, 0);
                            // Payload: a float bin length, then one float level per bin. A 20-byte
                            // payload with 0.1 m bins gives four points at 0, 0.1, 0.2 and 0.3 m.
                            int range_bin_num = (recv_payload.Length - 4) / 4;
                            chart_signal_verify.Series[0].Points.Clear();
                            for (int i = 0; i < range_bin_num; i++)
                            {
                                chart_signal_verify.Series[0].Points.AddXY(i * range_bin_length, BitConverter.ToSingle(recv_payload, 4 + i * 4));
                            }

                            // The strongest bin gets a circle marker and a red label with its
                            // level.
                            var max_p = chart_signal_verify.Series[0].Points.FindMaxByValue();
                            var maxpos = chart_signal_verify.Series[0].Points.IndexOf(max_p);
                            chart_signal_verify.Series[0].Points[maxpos].Font = new System.Drawing.Font("Consolas", 16F, FontStyle.Bold);
                            chart_signal_verify.Series[0].Points[maxpos].Label = chart_signal_verify.Series[0].Points[maxpos].YValues[0].ToString("0.00");
                            chart_signal_verify.Series[0].Points[maxpos].LabelForeColor = Color.Red;
                            chart_signal_verify.Series[0].Points[maxpos].MarkerSize = 8;
                            chart_signal_verify.Series[0].Points[maxpos].MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle;
                        }
                    }
                    else 
                    {
                        // Any other command shows its raw frame in the ack box.
                        textBox_ack.Text = BitConverter.ToString(src_data).Replace("-", " ");
                    }
                }));
            }
            catch
            {
                // Any exception from the handling above, including one raised inside the first
                // Invoke, ends here.
                Invoke(new Action(() => {
                    toolStripStatusLabel_status.Text = "Error";
                }));
            }

            // After a reset ACK the UI is locked while com_reconnect closes and reopens the port.
            // This blocks the receive thread for at least 500 ms and up to about 5 s, so no frames
            // are parsed meanwhile.
            if (reset_triggered)
            {
                Invoke(new Action(() => {
                    tabControl_main.Enabled = false;
                    panel_top.Enabled = false;
                }));

                com_reconnect();
                
                Invoke(new Action(() => {
                    tabControl_main.Enabled = true;
                    panel_top.Enabled = true;
                }));
            }
        }



        /// <summary>
        /// Called about every 10 ms by the receive thread. It appends waiting bytes to
        /// _receive_data, then repeatedly finds a header, checks the command byte, waits for the
        /// full length, verifies the CRC and dispatches the frame. Any unfinished tail is kept for
        /// the next call.
        /// </summary>
        private void serial_data_process()
        {
            int index = 0;

            // A closed port, for example after Disconnect, discards partial data so an old
            // fragment cannot join the next session's bytes.
            if (!serial_port.IsOpen)
            {
                if (_receive_data.Length > 0)
                    _receive_data = new byte[0];
                return;
            }
            
            // With nothing new to read, the call returns for up to 50 polls. After that, each
            // empty poll drops one buffered byte and parses again, so a stuck partial frame is
            // eventually skipped.
            if (serial_port.BytesToRead == 0)
            {
                if (data_timeout_count < 50)
                {
                    data_timeout_count++;
                    return;
                }
                else
                {
                    if (_receive_data.Length != 0)
                        _receive_data = _receive_data.Skip(1).ToArray();
                    else
                        return;
                }
            }

            try
            {
                int payload_length;
                // BytesToRead is sampled once; bytes that arrive later are picked up on the next
                // poll.
                byte[] temp_data = new byte[serial_port.BytesToRead];
                // Mono's Read waits for data and throws even when no bytes are asked for.
                if (temp_data.Length > 0)
                    serial_port.Read(temp_data, 0, temp_data.Length);
                _receive_data = _receive_data.Concat(temp_data).ToArray();

                while (index < _receive_data.Length)
                {
                    // If no header is left, nothing in the buffer can start a frame, so it is all
                    // discarded.
                    index = Array.IndexOf(_receive_data, PACKET_HEADER, index);
                    if (index < 0)
                    {
                        _receive_data = new byte[0];
                        return;
                    }
                    else
                    {
                        // Bytes before the header are dropped, and the header becomes offset 0.
                        _receive_data = _receive_data.Skip(index).ToArray();
                        index = 0;
                    }

                    // Six bytes is the smallest frame: header, command, two length bytes and two
                    // CRC bytes.
                    if ((_receive_data.Length - index) >= 6)
                    {
                        index += 1;
                        int command_byte = _receive_data[index++];
                        // An unknown command byte means this header was a false match. One byte is
                        // skipped and the rest waits for the next poll.
                        if (!Enum.IsDefined(typeof(command_list), command_byte))
                        {
                            _receive_data = _receive_data.Skip(1).ToArray();
                            return;
                        }
                        else
                        {
                            // The length is little-endian: bytes 0x04 0x02 give 516.
                            payload_length = _receive_data[index++];
                            payload_length += _receive_data[index++] << 8;

                            // The length is compared against the whole buffer because the header
                            // sits at offset 0 here.
                            if(_receive_data.Length < (payload_length + 6))
                            {
                                //continue to wait next serial RX
                                return;
                            }
                            {
                                // index is 4 at this point, so index minus 4 copies the frame from
                                // its header.
                                Byte[] _new_data = new byte[payload_length + 6];
                                Array.Copy(_receive_data, index - 4, _new_data, 0, (payload_length + 6));
                                // The CRC covers header, command, length and payload; the received
                                // CRC is stored low byte first.
                                UInt16 crc_check = crc16(_new_data, payload_length + 4);
                                UInt16 crc_recv = _new_data[payload_length + 4];
                                crc_recv = (UInt16)(crc_recv | (_new_data[payload_length + 5] << 8));

                                if (crc_check == crc_recv)
                                {
                                    //command procecss
                                    if (payload_length > 0)
                                        command_handle(_new_data, payload_length);
                                    // index is 4 after the length bytes, so adding the payload
                                    // plus 2 CRC bytes points just past the frame. A 2-byte ACK
                                    // frame advances 8.
                                    index += (payload_length + 2);
                                    _receive_data = _receive_data.Skip(index).ToArray();
                                    index = 0;
                                    data_timeout_count = 0;
                                }
                                else
                                {
                                    // On a CRC mismatch only the header byte is skipped, so a real
                                    // frame starting inside the rejected bytes can still be found.
                                    _receive_data = _receive_data.Skip(1).ToArray();
                                    index = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        //return and read next part
                        return;
                    }
                }
            }
            catch 
            {

            }
        }

        /// <summary>
        /// Body of the receive thread. It runs until Form_Closed aborts it, whether or not a port
        /// is open.
        /// </summary>
        private void serial_data_rx_loop()
        {
            while(true)
            {
                serial_data_process();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Wraps src_data in header, command, little-endian length and CRC, then writes the frame.
        /// Returns 0 after the write and -1 if writing throws. It updates textBox_command, so it
        /// must run on the UI thread; background callers go through Invoke.
        /// </summary>
        private int send_command(byte[] src_data, int cmd_id)
        {
            // Six bytes of framing surround the payload, so a version request with no payload is
            // six bytes long.
            Byte[] packet = new byte[src_data.Length + 6];
            int index = 0;
            packet[index] = PACKET_HEADER;
            index++;
            packet[index] = (Byte)cmd_id;
            index++;
            // Length low byte then high byte: a 516-byte payload gives 0x04 0x02.
            packet[index] = (Byte)(src_data.Length & 0xFF);
            index++;
            packet[index] = (Byte)((src_data.Length >> 8) & 0xFF);
            index++;

            Array.Copy(src_data, 0, packet, index, src_data.Length);
            index += src_data.Length;
            // The CRC covers the first index bytes, that is everything written so far, and is
            // appended low byte first.
            UInt16 crc = crc16(packet, index);
            packet[index] = (Byte)(crc & 0xFF);
            index++;
            packet[index] = (Byte)(crc>>8);
            index++;

            // Periodic temperature polls are kept out of the sent-command box unless Temperature
            // is the item being viewed.
            if(cmd_id != (int)command_list.CMD_ID_TEMPERATURE || (cmd_id == (int)command_list.CMD_ID_TEMPERATURE && item_isequal(comboBox_item.Text, item_list.TEMPERATURE)))
                textBox_command.Text = BitConverter.ToString(packet).Replace("-", " ");
            // Clearing these before the write means a waiting caller only counts replies that
            // arrive after this send.
            ack_received = false;
            ack_result = -1;
            ack_command = -1;
            recv_command = -1;

            try
            {
                // After an acknowledged sleep request, a single zero byte goes out ahead of the
                // next packet; later packets are sent without it.
                if (sleep_entered)
                {
                    Byte[] empty = new byte[1];
                    serial_port.Write(empty, 0, empty.Length);
                    sleep_entered = false;
                }

                serial_port.Write(packet, 0, packet.Length);
            }
            catch
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// True only when src_text is the display text of item_id in the active list. Items missing
        /// from the current app's list never match.
        /// </summary>
        private bool item_isequal(string src_text, item_list item_id)
        {
            foreach (var item_dict in current_config_item_list)
            {
                if (src_text == item_dict.Value.Item_str && item_id == item_dict.Key)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Refreshes the port list each time the port drop-down opens.
        /// </summary>
        private void comport_check(object sender, EventArgs e)
        {
            comport_update();
        }

        /// <summary>
        /// Duplicate port names are collapsed through a HashSet before the list is refilled. The
        /// current selection is lost, and the typed text is kept by the combo box.
        /// </summary>
        private void comport_update()
        {
            //comport serial port
            HashSet<string> comlist_temp = new HashSet<string>(SerialPort.GetPortNames());
            comboBox_comport.Items.Clear();
            foreach (string str in comlist_temp)
            {
                comboBox_comport.Items.Add(str);
            }
        }

        /// <summary>
        /// Has no effect on Unix, where the form stays maximised. Elsewhere it returns to Normal
        /// state first, then switches between a resizable frame with maximise and a fixed dialog
        /// without it.
        /// </summary>
        private void form_set_sizeable(bool enable)
        {
            //check platform
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return;
 
            this.WindowState = FormWindowState.Normal;
            if(enable)
            {
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
                this.MaximizeBox = true;
            }
            else
            {
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
            }
        }

        /// <summary>
        /// Each tab has its own window size. Config and firmware pages are fixed dialogs; event and
        /// chart pages are resizable.
        /// </summary>
        private void tab_form_size_update()
        {
            if (tabControl_main.SelectedTab == tabPage_config)
            {
                this.Width = 550;
                this.Height = 450;
                form_set_sizeable(false);
            }  
            else if (tabControl_main.SelectedTab == tabPage_presence_event)
            {
                this.Width = 1100;
                this.Height = 700;
                form_set_sizeable(true);
            }
            else if (tabControl_main.SelectedTab == tabPage_counter_event)
            {
                this.Width = 1100;
                this.Height = 710;
                form_set_sizeable(true);
            }
            else if (tabControl_main.SelectedTab == tabPage_fw_update)
            {
                // The firmware page is larger on Unix, presumably for its fonts; the size is fixed
                // on both platforms.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    this.Width = 450;
                    this.Height = 350; 
                }
                else
                { 
                    this.Width = 395;
                    this.Height = 330;  
                }
                form_set_sizeable(false);
            }
            else if ((tabControl_main.SelectedTab == tabPage_presence_calibrate) || (tabControl_main.SelectedTab == tabPage_signal_verification))
            {
                this.Width = 1100;
                this.Height = 670;
                form_set_sizeable(true);
            }
        }

        /// <summary>
        /// Swaps the visible tabs and the active item list for an app, inserting the app page at
        /// index 1, after Config. Re-selecting the current app only hides the on-demand pages:
        /// calibration for the presence app and signal verification for any app.
        /// </summary>
        private void form_app_update(app_list app_select)
        {
            if (current_app_select == app_select)
            {
                //remove cal and verify page until they are requested again
                if (app_select == app_list.APP_PRESENCE)
                { 
                    tabControl_main.TabPages.Remove(tabPage_presence_calibrate);
                }

                tabControl_main.TabPages.Remove(tabPage_signal_verification);
                return;
            }
            current_app_select = app_select;

            if (app_select == app_list.APP_PRESENCE)
            {
                // The other app's page and both on-demand pages are removed before the presence
                // page is inserted, so at most one app page is ever shown.
                tabControl_main.TabPages.Remove(tabPage_counter_event);

                //remove cal and verify page
                tabControl_main.TabPages.Remove(tabPage_presence_calibrate);
                tabControl_main.TabPages.Remove(tabPage_signal_verification);

                //insert `presence fuction tab`
                tabControl_main.TabPages.Insert(1, tabPage_presence_event);
                // Button and reply handlers look up item texts in this list from now on.
                current_config_item_list = config_item_list_presence;
                radioButton_temperature.Visible = true;
            }
            else if (app_select == app_list.APP_COUNTER)
            {
                tabControl_main.TabPages.Remove(tabPage_presence_event);

                //remove cal and verify page
                tabControl_main.TabPages.Remove(tabPage_presence_calibrate);
                tabControl_main.TabPages.Remove(tabPage_signal_verification);

                //insert `event_pag` tab
                tabControl_main.TabPages.Insert(1, tabPage_counter_event);
                current_config_item_list = config_item_list_counter;
                // The temperature toggle is offered in both app layouts.
                radioButton_temperature.Visible = true;
            }
            else if (app_select == app_list.APP_BOOTLOADER)
            {
                tabControl_main.TabPages.Remove(tabPage_counter_event);
                tabControl_main.TabPages.Remove(tabPage_presence_event);

                //if in bootloader, remove all app pages
                tabControl_main.TabPages.Remove(tabPage_presence_calibrate);
                tabControl_main.TabPages.Remove(tabPage_signal_verification);

                current_config_item_list = config_item_list_bootloader;
                // Temperature polling is hidden in bootloader mode.
                radioButton_temperature.Visible = false;

            }

            // Rebuilding the items resets the selection to index 0, which is Version in every
            // list, and raises set_item_changed.
            comboBox_item.Items.Clear();
            foreach (var key_pair in current_config_item_list)
            {
                // Production and GPIO tests are kept out of the drop-down.
                if (key_pair.Key != item_list.PRODUCTION_TEST && key_pair.Key != item_list.GPIO_TEST)
                {
                    comboBox_item.Items.Add(key_pair.Value.Item_str);
                }
            }
            if (comboBox_item.Items.Count > 0)
                comboBox_item.SelectedIndex = 0;
        }

        /// <summary>
        /// Drops DTR and RTS, discards both buffers and closes. If any step throws, Close is
        /// attempted again. Disconnect runs this on its own thread.
        /// </summary>
        private void close_serial_port()
        {
            try
            {
                serial_port.DtrEnable = false;
                serial_port.RtsEnable = false;
                serial_port.DiscardInBuffer();
                serial_port.DiscardOutBuffer();
                serial_port.Close();
            }
            catch
            {
                serial_port.Close();
            }
        }


        /// <summary>
        /// Runs when the selected item changes. It resets the parameter box, fills its choices and
        /// enables Get and Set for the item. On the Config tab while connected, it then sends a Get
        /// for items that can be read.
        /// </summary>
        private void set_item_changed(object sender, EventArgs e)
        {
            string[] param_strs = null;
            comboBox_param.Enabled = true;
            comboBox_param.Items.Clear();
            comboBox_param.Text = string.Empty;
            // Pick-only by default; items that accept a typed value switch to DropDown below.
            comboBox_param.DropDownStyle = ComboBoxStyle.DropDownList;
            textBox_ptest_result.Visible = false;
            label_ptest_result.Visible = false;

            if (item_isequal(comboBox_item.Text, item_list.VERSION))
            {
                label_param.Text = "FW version";
                button_set.Enabled = false;
                button_get.Enabled = true;
            }
            else if (item_isequal(comboBox_item.Text, item_list.MAX_RANGE))
            {
                // Presets for a free-entry field. button_set_Click sends the text as a float, so
                // any number can be typed.
                param_strs = new string[] { "0.66", "1.00", "1.33", "1.66", "2.00", "2.33", "2.66", "3.00", "4.00", "5.00" };
                label_param.Text = "Distance (m)";
                button_set.Enabled = true;
                button_get.Enabled = true;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.SENSITIVITY))
            {
                // The selected index is the byte sent, so Low is 0 and Max is 3.
                param_strs = new string[] { "Low", "Medium", "High", "Max" };
                label_param.Text = "Level";
                button_set.Enabled = true;
                button_get.Enabled = true;
            }
            else if (item_isequal(comboBox_item.Text, item_list.EVENT_CONTROL))
            {
                param_strs = new string[] { "off", "on" };
                label_param.Text = "Select";
                button_set.Enabled = true;
                button_get.Enabled = true;
            }
            else if (item_isequal(comboBox_item.Text, item_list.GET_PRESENCE_EVENT))
            {
                // Read-only item: the ack box shows the event frame once it arrives.
                label_param.Text = "Get presence";
                button_set.Enabled = false;
                button_get.Enabled = true;
                comboBox_param.Enabled = false;
            }
            else if (item_isequal(comboBox_item.Text, item_list.RESET))
            {
                // Set sends an empty payload; the device's ACK triggers the port reopen in
                // command_handle.
                label_param.Text = "Reset";
                button_set.Enabled = true;
                button_get.Enabled = false;
                comboBox_param.Enabled = false;
            }
            else if (item_isequal(comboBox_item.Text, item_list.PRESENCE_ON_OFF))
            {
                param_strs = new string[] { "off", "on" };
                label_param.Text = "Select";
                button_set.Enabled = true;
                button_get.Enabled = false;
            }
            else if (item_isequal(comboBox_item.Text, item_list.RFCW_TEST))
            {
                // A chosen entry sends its index; typed text is sent as a float instead, if it is
                // positive.
                param_strs = new string[] { "Disable", "Low", "Mid", "High", "Low TX off", "Mid TX off", "High TX off" };
                label_param.Text = "Select";
                button_set.Enabled = true;
                button_get.Enabled = false;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.SELF_TEST))
            {
                // Self test sends the index 0 to 4, and its ACK result is reported as pass or
                // fail.
                param_strs = new string[] { "Test 0", "Test 1", "Test 2", "Test 3", "Test 4" };
                label_param.Text = "Select";
                button_set.Enabled = true;
                button_get.Enabled = false;
            }
            else if (item_isequal(comboBox_item.Text, item_list.PRODUCTION_TEST))
            {
                // Production test results come back as floats in the result box shown here.
                param_strs = new string[] { "Test 0", "Test 1", "Test 2", "Test 3", "Test 4", "Test 5", "Test 6", "Test 7", "Test 8" };
                label_param.Text = "Select";
                button_set.Enabled = true;
                button_get.Enabled = false;
                textBox_ptest_result.Visible = true;
                label_ptest_result.Visible = true;
                textBox_ptest_result.Text = string.Empty;
            }
            else if (item_isequal(comboBox_item.Text, item_list.GPIO_TEST))
            {
                // An empty entry for typing the pin number, which is sent as one byte.
                param_strs = new string[] { string.Empty };
                label_param.Text = "Test pin";
                button_set.Enabled = true;
                button_get.Enabled = false;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.TEMPERATURE))
            {
                param_strs = new string[] { string.Empty };
                label_param.Text = "Temperature (°C)";
                button_set.Enabled = false;
                button_get.Enabled = true;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.SLEEP_MODE))
            {
                // The only choice; Set sends 1 regardless.
                param_strs = new string[] { "Deep sleep" };
                label_param.Text = "Select";
                button_set.Enabled = true;
                button_get.Enabled = false;
            }
            else if (item_isequal(comboBox_item.Text, item_list.CALIBRATE_MODE))
            {
                param_strs = new string[] { "Disable", "Enable" };
                label_param.Text = "Select";
                button_set.Enabled = true;
                button_get.Enabled = false;
            }
            else if (item_isequal(comboBox_item.Text, item_list.CALIBRATE_RATE))
            {
                // Sent as the parsed number 1 to 4, not as the index.
                param_strs = new string[] { "1", "2", "3", "4" };
                label_param.Text = "Select";
                button_set.Enabled = true;
                button_get.Enabled = false;
            }
            else if (item_isequal(comboBox_item.Text, item_list.SIGNAL_VERIFY_MODE))
            {
                param_strs = new string[] { "Disable", "Enable" };
                label_param.Text = "Select";
                button_set.Enabled = true;
                button_get.Enabled = false;
            }
            else if (item_isequal(comboBox_item.Text, item_list.PRESENCE_DETECT_MODE))
            {
                // Set sends the index and replies select by index, so this order defines the
                // mapping.
                param_strs = new string[] { "Macro then micro", "Macro only", "Micro only", "Macro and micro" };
                label_param.Text = "Select";
                button_set.Enabled = true;
                button_get.Enabled = true;
            }
            else if (item_isequal(comboBox_item.Text, item_list.MIN_RANGE))
            {
                param_strs = new string[] { "0.33", "1.00", "2.00" };
                label_param.Text = "Distance (m)";
                button_set.Enabled = true;
                button_get.Enabled = true;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.MACRO_THRESHOLD))
            {
                param_strs = new string[] { string.Empty };
                label_param.Text = "Value";
                button_set.Enabled = true;
                button_get.Enabled = true;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.MICRO_THRESHOLD))
            {
                param_strs = new string[] { string.Empty };
                label_param.Text = "Value";
                button_set.Enabled = true;
                button_get.Enabled = true;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.MACRO_VALID))
            {
                param_strs = new string[] { string.Empty };
                label_param.Text = "Value";
                button_set.Enabled = true;
                button_get.Enabled = true;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.MICRO_VALID))
            {
                param_strs = new string[] { string.Empty };
                label_param.Text = "Value";
                button_set.Enabled = true;
                button_get.Enabled = true;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.MACRO_TRIGGER_RANGE))
            {
                // Typed or picked, these three items are parsed as a byte and sent as 16 bits.
                param_strs = new string[] { "1", "2", "3" };
                label_param.Text = "Value";
                button_set.Enabled = true;
                button_get.Enabled = true;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.MACRO_TRIGGER_DELAY))
            {
                param_strs = new string[] { "0", "3", "5", "7", "10" };
                label_param.Text = "Value";
                button_set.Enabled = true;
                button_get.Enabled = true;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.CHIRP_PER_FRAME))
            {
                param_strs = new string[] { "1", "4", "8", "16" };
                label_param.Text = "Number of chirps";
                button_set.Enabled = true;
                button_get.Enabled = true;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.UNIQUE_ID))
            {
                param_strs = new string[] { string.Empty };
                label_param.Text = "Unique ID";
                button_set.Enabled = false;
                button_get.Enabled = true;
                comboBox_param.DropDownStyle = ComboBoxStyle.DropDown;
            }
            else if (item_isequal(comboBox_item.Text, item_list.COUNTER_GPIO_MODE))
            {
                // Index 0 and 1 are both the value sent and the value a reply selects.
                param_strs = new string[] { "LED drive mode", "GPIO active mode" };
                label_param.Text = "Select";
                button_set.Enabled = true;
                button_get.Enabled = true;
            }

            // Items with no choices leave the parameter box disabled; otherwise the first choice
            // is selected.
            if (param_strs != null)
            {
                for (int i = 0; i < param_strs.Length; i++)
                {
                    comboBox_param.Items.Add(param_strs[i]);
                }
                comboBox_param.SelectedIndex = 0;
            }
            else
            {
                comboBox_param.Enabled = false;
            }

            // Only the Config tab clears the status and both packet boxes.
            if (tabControl_main.SelectedTab == tabPage_config)
            {
                toolStripStatusLabel_status.Text = string.Empty;
                textBox_command.Text = string.Empty;
                textBox_ack.Text = string.Empty;
                // The button text is the connection flag: Disconnect means a port is open.
                if (button_com.Text == "Disconnect")
                {
                    // Readable items are fetched immediately so the box shows the device's current
                    // value.
                    if (item_isequal(comboBox_item.Text, item_list.VERSION) || item_isequal(comboBox_item.Text, item_list.MAX_RANGE) ||
                        item_isequal(comboBox_item.Text, item_list.SENSITIVITY) || item_isequal(comboBox_item.Text, item_list.EVENT_CONTROL) ||
                        item_isequal(comboBox_item.Text, item_list.TEMPERATURE) || item_isequal(comboBox_item.Text, item_list.MIN_RANGE) ||
                        item_isequal(comboBox_item.Text, item_list.MACRO_THRESHOLD) || item_isequal(comboBox_item.Text, item_list.MICRO_THRESHOLD) ||
                        item_isequal(comboBox_item.Text, item_list.MACRO_VALID) || item_isequal(comboBox_item.Text, item_list.MICRO_VALID) ||
                        item_isequal(comboBox_item.Text, item_list.MACRO_TRIGGER_RANGE) || item_isequal(comboBox_item.Text, item_list.MACRO_TRIGGER_DELAY) ||
                        item_isequal(comboBox_item.Text, item_list.CHIRP_PER_FRAME) || item_isequal(comboBox_item.Text, item_list.PRESENCE_DETECT_MODE) ||
                        item_isequal(comboBox_item.Text, item_list.UNIQUE_ID) || item_isequal(comboBox_item.Text, item_list.COUNTER_GPIO_MODE))
                        button_get_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// On entering a tab, requests the values it displays. It then hides and clears the
        /// calibration log and resizes the window; the log comes back with the next calibration
        /// message.
        /// </summary>
        private void tab_changed(object sender, EventArgs e)
        {
            if (tabControl_main.SelectedTab == tabPage_presence_event)
            {
                // Presence state first, then both thresholds, which the calibration labels read.
                send_command(new byte[0] { }, (int)command_list.CMD_ID_GET_PRESENCE);
                send_command(new byte[0] { }, (int)command_list.CMD_ID_MACRO_THRESHOLD);
                send_command(new byte[0] { }, (int)command_list.CMD_ID_MICRO_THRESHOLD);
            }
            else if (tabControl_main.SelectedTab == tabPage_counter_event)
            {
                //request parameters
                send_command(new byte[0] { }, (int)command_list.CMD_ID_COUNTER_ENTRANCE_WIDTH);
                // All counter settings are requested together; each reply updates one control.
                send_command(new byte[0] { }, (int)command_list.CMD_ID_COUNTER_ORIENTATION);
                send_command(new byte[0] { }, (int)command_list.CMD_ID_COUNTER_INOUT_REVERSE);
                send_command(new byte[0] { }, (int)command_list.CMD_ID_COUNTER_INOUT_COUNT);
                send_command(new byte[0] { }, (int)command_list.CMD_ID_COUNTER_SENSOR_POSITION);
                send_command(new byte[0] { }, (int)command_list.CMD_ID_COUNTER_CEILING_HEIGHT);
                send_command(new byte[0] { }, (int)command_list.CMD_ID_COUNTER_MIN_PERSON_HEIGHT);
                send_command(new byte[0] { }, (int)command_list.CMD_ID_COUNTER_TRAFFIC_LIGHT_ZONE);
                send_command(new byte[0] { }, (int)command_list.CMD_ID_COUNTER_SENSITIVITY);
            }
            else if (tabControl_main.SelectedTab == tabPage_presence_calibrate)
            {
                // Requesting the presence state seeds the state label, and clearing the series
                // restarts both charts.
                send_command(new byte[0] { }, (int)command_list.CMD_ID_GET_PRESENCE);
                
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                {
                    chart_macro.Series.Clear();
                    chart_micro.Series.Clear();
                }
            }

            toolStripStatusLabel_status.Text = string.Empty;

            label_calibrate.Visible = false;
            richTextBox_calibrate.Visible = false;
            label_macro_threshold.Visible = false;
            label_micro_threshold.Visible = false;
            button_copy_calibrate_log.Visible = false;
            richTextBox_calibrate.Text = string.Empty;
            // The line counter restarts with the cleared text, so the next 15 lines follow the
            // view again.
            calibration_test_line_num = 0;

            tab_form_size_update();
        }



        /// <summary>
        /// Returns the command byte for the selected item text, or -1 when no entry matches.
        /// </summary>
        private int get_command_id()
        {
            foreach (var item_dict in current_config_item_list)
            {
                if (comboBox_item.Text == item_dict.Value.Item_str)
                    return item_dict.Value.Cmd_id;
            }
            return -1;
        }

        /// <summary>
        /// Sets a fail message first. A successful reply overwrites it, so the message remains only
        /// if nothing comes back.
        /// </summary>
        private void button_get_Click(object sender, EventArgs e)
        {
            int command = get_command_id();
            textBox_ack.Text = string.Empty;

            if (item_isequal(comboBox_item.Text, item_list.VERSION))
            {
                toolStripStatusLabel_status.Text = "Get version fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.MAX_RANGE))
            {
                toolStripStatusLabel_status.Text = "Get max range fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.SENSITIVITY))
            {
                toolStripStatusLabel_status.Text = "Get sensitivity fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.EVENT_CONTROL))
            {
                toolStripStatusLabel_status.Text = "Get event control fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.TEMPERATURE))
            {
                toolStripStatusLabel_status.Text = "Get temperature fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.MIN_RANGE))
            {
                toolStripStatusLabel_status.Text = "Get min range fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.MACRO_THRESHOLD))
            {
                toolStripStatusLabel_status.Text = "Get macro threshold fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.MICRO_THRESHOLD))
            {
                toolStripStatusLabel_status.Text = "Get micro threshold fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.MACRO_VALID))
            {
                toolStripStatusLabel_status.Text = "Get macro valid fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.MICRO_VALID))
            {
                toolStripStatusLabel_status.Text = "Get micro valid fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.MACRO_TRIGGER_RANGE))
            {
                toolStripStatusLabel_status.Text = "Get macro trigger range fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.MACRO_TRIGGER_DELAY))
            {
                toolStripStatusLabel_status.Text = "Get macro trigger delay fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.CHIRP_PER_FRAME))
            {
                toolStripStatusLabel_status.Text = "Get chirp per frame fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.PRESENCE_DETECT_MODE))
            {
                toolStripStatusLabel_status.Text = "Get detect mode fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.UNIQUE_ID))
            {
                toolStripStatusLabel_status.Text = "Get unique ID fail";
            }
            else if (item_isequal(comboBox_item.Text, item_list.COUNTER_GPIO_MODE))
            {
                toolStripStatusLabel_status.Text = "Get GPIO mode fail";
            }

            try
            {
                // The item's command is sent with an empty payload.
                send_command(new byte[0] { }, command);

            }
            catch
            {
                button_connect_Click(sender, e);
            }
        }

        /// <summary>
        /// Builds the payload for the selected item from the parameter box and sends it. Text that
        /// fails to parse shows Error, and an item without a payload rule sends nothing.
        /// </summary>
        private void button_set_Click(object sender, EventArgs e)
        {
            int command = get_command_id();
            Byte[] payload = null;

            try
            {

                toolStripStatusLabel_status.Text = string.Empty;
                textBox_ack.Text = string.Empty;
                // Mode switches also add or remove their tabs locally, before the command is sent.
                if (command == (int)command_list.CMD_ID_PRODUCTION_TEST)
                {
                    textBox_ptest_result.Text = string.Empty;
                }
                else if (command == (int)command_list.CMD_ID_CALIBRATE_MODE)
                {
                    // Disabling calibration closes the CSV file and removes its tab; enabling adds
                    // the tab at index 2, except on Unix.
                    if (comboBox_param.SelectedIndex == 0)
                    {
                        calibration_file_close();
                        tabControl_main.Controls.Remove(tabPage_presence_calibrate);
                    }
                    else if ((comboBox_param.SelectedIndex == 1) && (!tabControl_main.Controls.Contains(tabPage_presence_calibrate))&&
                             (Environment.OSVersion.Platform != PlatformID.Unix))
                    { 
                        tabControl_main.TabPages.Insert(2, tabPage_presence_calibrate);
                    }
                }
                else if (command == (int)command_list.CMD_ID_SIGNAL_VERIFY_MODE)
                {
                    // Same local tab handling for signal verification.
                    if (comboBox_param.SelectedIndex == 0)
                    {
                        tabControl_main.Controls.Remove(tabPage_signal_verification);
                    }
                    else if ((comboBox_param.SelectedIndex == 1) && (!tabControl_main.Controls.Contains(tabPage_signal_verification)) &&
                        (Environment.OSVersion.Platform != PlatformID.Unix))
                    {
                        tabControl_main.TabPages.Insert(2, tabPage_signal_verification);
                    }
                }
                else if (command == (int)command_list.CMD_ID_PRESENCE_ON_OFF)
                {
                    // Turning detection on or off resets the traffic image to Go.
                    pictureBox_count_image.Image = Resources.Go;
                }
                switch (command)
                {
                    case (int)command_list.CMD_ID_MAX_RANGE:
                    case (int)command_list.CMD_ID_MIN_RANGE:
                    case (int)command_list.CMD_ID_MACRO_THRESHOLD:
                    case (int)command_list.CMD_ID_MICRO_THRESHOLD:
                    case (int)command_list.CMD_ID_MACRO_VALID:
                    case (int)command_list.CMD_ID_MICRO_VALID:
                        // Float parameters go as 4 bytes in machine byte order, so "1.66" is sent
                        // as the float 1.66.
                        payload = BitConverter.GetBytes(float.Parse(comboBox_param.Text));
                        break;
                    case (int)command_list.CMD_ID_SENSITIVITY:
                    case (int)command_list.CMD_ID_STATUS_CTRL:
                    case (int)command_list.CMD_ID_PRESENCE_ON_OFF:
                    case (int)command_list.CMD_ID_SELF_TEST:
                    case (int)command_list.CMD_ID_CALIBRATE_MODE:
                    case (int)command_list.CMD_ID_PRODUCTION_TEST:
                    case (int)command_list.CMD_ID_COUNTER_GPIO_MODE:
                    case (int)command_list.CMD_ID_SIGNAL_VERIFY_MODE:
                    case (int)command_list.CMD_ID_DETECT_MODE:
                        // Choice items send the selected index as one byte; High sensitivity is 2.
                        payload = new Byte[1];
                        payload[0] = (Byte)comboBox_param.SelectedIndex;
                        break;
                    case (int)command_list.CMD_ID_CALIBRATE_RATE:
                    case (int)command_list.CMD_ID_OUTPIN_TEST:
                        payload = new Byte[1];
                        // These send the typed number itself, truncated to a byte by the cast.
                        payload[0] = (Byte)int.Parse(comboBox_param.Text);
                        break;
                    case (int)command_list.CMD_ID_MACRO_TRIG_RANGE:
                    case (int)command_list.CMD_ID_MACRO_TRIG_DELAY:
                    case (int)command_list.CMD_ID_PRESENCE_CHIRP_PER_FRAME:
                        // Parsed as a byte (0 to 255) and widened to 16 bits, so "16" goes out as
                        // 10 00 on a little-endian machine.
                        payload = BitConverter.GetBytes((Int16)byte.Parse(comboBox_param.Text));
                        break;

                    // Sleep sends 1 whatever is selected.
                    case (int)command_list.CMD_ID_SLEEP_MODE:
                        payload = new Byte[1];
                        payload[0] = 0x01;
                        break;
                    case (int)command_list.CMD_ID_RFCW_TEST:
                        if (comboBox_param.SelectedIndex != -1)
                            payload = new Byte[1] { (Byte)comboBox_param.SelectedIndex };
                        else
                        {
                            // Typed text must parse to a positive float. Zero or less stops with
                            // Error, and nothing is sent.
                            if (float.Parse(comboBox_param.Text) > 0)
                                payload = BitConverter.GetBytes(float.Parse(comboBox_param.Text));
                            else
                            {
                                toolStripStatusLabel_status.Text = "Error";
                                return;
                            }
                        }
                        break;
                    // Reset and get presence need no parameter.
                    case (int)command_list.CMD_ID_RESET:
                    case (int)command_list.CMD_ID_GET_PRESENCE:
                        payload = new Byte[0] { };
                        break;
                }

                if (payload != null)
                {
                    try
                    {
                        send_command(payload, command);
                    }
                    catch
                    {
                        button_connect_Click(sender, e);
                    }
                }
            }
            catch
            {
                toolStripStatusLabel_status.Text = "Error";
            }
        }

        /// <summary>
        /// Toggles the connection according to the button's text. Connect opens the port, starts
        /// the receive thread once, enables the tabs and requests the version, whose reply selects
        /// the app layout. Disconnect closes the port on a separate thread and resets the display.
        /// </summary>
        private void button_connect_Click(object sender, EventArgs e)
        {
            // A typed port name is accepted even with no list selection.
            if (comboBox_comport.SelectedIndex == -1 && comboBox_comport.Text == string.Empty)
            {
                toolStripStatusLabel_status.Text = "No comport selected";
                return;
            }

            this.button_com.Enabled = false;
            if (button_com.Text == "Connect")
            {
                try
                {
                    // 115200 baud, 8 data bits, no parity, one stop bit and no flow control.
                    serial_port = new SerialPort(comboBox_comport.Text, 115200, Parity.None, 8, StopBits.One);
                    serial_port.ReadTimeout = 1;
                    serial_port.Handshake = Handshake.None;
                    serial_port.RtsEnable = true;
                    serial_port.DtrEnable = true;

                    serial_port.Open();
                    // The receive thread outlives disconnects and follows the serial_port field,
                    // so it is created only once.
                    if (serial_data_rx_thread == null)
                    {
                        serial_data_rx_thread = new Thread(serial_data_rx_loop);
                        serial_data_rx_thread.Start();
                    }

                    button_com.Text = "Disconnect";
                    toolStripStatusLabel_status.Text = string.Empty;
                    comboBox_comport.Enabled = false;
                    tabControl_main.Enabled = true;
                    // Selecting Version first makes the request below a version request in every
                    // app layout.
                    comboBox_item.SelectedIndex = 0;
                    progressBar.Value = 0;
                    // The next version reply will choose the app layout.
                    connect_state = connection_status.FIRST_CONNECT;
                    button_get_Click(sender, e);
                }
                catch (System.Exception sys_e)
                {
                    // One specific HResult is reported as a port failure; anything else as a
                    // device failure.
                    if (sys_e.HResult == -2147024891)
                        toolStripStatusLabel_status.Text = "Fail to connect comport";
                    else
                        toolStripStatusLabel_status.Text = "Fail to connect device";
                    serial_port.Close();
                }
            }
            else
            {
                // The receive thread keeps running after this; it sees the closed port and empties
                // its buffer.
                Thread close_port = new Thread(close_serial_port);
                close_port.Start();

                button_com.Text = "Connect";
                toolStripStatusLabel_status.Text = "Please connect device";
                comboBox_param.Text = string.Empty;
                textBox_command.Text = string.Empty;
                textBox_ack.Text = string.Empty;
                textBox_event.Text = string.Empty;
                comboBox_comport.Enabled = true;
                tabControl_main.Enabled = false;
                label_time.Text = "---";
                label_event.Text = "---";
                label_distance.Text = "---";
                label_event.ForeColor = Color.Black;
                radioButton_temperature.Text = "Temperature: ";
                // The next connection starts app detection again.
                connect_state = connection_status.DISCONNECTED;

                // Stops CSV logging through the checkbox handler.
                calibration_file_close();
            }
            this.button_com.Enabled = true;
        }

        /// <summary>
        /// Unchecking the box runs checkBox_save_calibration_file_CheckedChanged, which closes the
        /// file and clears the field. The file is not closed here directly.
        /// </summary>
        private void calibration_file_close()
        {
            if (calibration_data_file != null)
            {
                checkBox_save_calibration_file.Checked = false;
            }
        }

        /// <summary>
        /// Stops the receive and timer threads and closes any calibration file.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            if (serial_data_rx_thread!=null && serial_data_rx_thread.IsAlive)
                serial_data_rx_thread.Abort();
            if (timer_thread != null && timer_thread.IsAlive)
                timer_thread.Abort();
            calibration_file_close();
        }

        /// <summary>
        /// Body of the temperature thread. Every 500 ms it decides on the UI thread whether to
        /// request a temperature.
        /// </summary>
        private void timer_event()
        {
            while(true)
            {
                Thread.Sleep(500);
                Invoke(new Action(() => {
                    if (temperature_poll && (serial_port != null) && (serial_port.IsOpen))
                    {
                        // A request goes out only when the output buffer is empty and the Config,
                        // calibration or signal verification tab is selected.
                        if ((serial_port.BytesToWrite == 0)&&((tabControl_main.SelectedTab == tabPage_config)||(tabControl_main.SelectedTab == tabPage_presence_calibrate) || (tabControl_main.SelectedTab == tabPage_signal_verification)))
                            send_command(new byte[0] { }, (int)command_list.CMD_ID_TEMPERATURE);
                    }
                }));
            }
        }

        /// <summary>
        /// Stops the flash and timer threads, then waits for queued output to drain before closing
        /// the port.
        /// </summary>
        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (fw_update_thread != null && fw_update_thread.IsAlive)
                fw_update_thread.Abort();

            timer_thread.Abort();
            if (serial_port != null && serial_port.IsOpen)
            {
                while (serial_port.BytesToWrite != 0) { Thread.Sleep(10); }
                serial_port.Close();
            }
        }

        /// <summary>
        /// Converts the cursor pixel to range and level and shows them 35 pixels above the cursor
        /// while inside the axis limits. Outside those limits, or if the conversion throws, the
        /// tooltip is removed.
        /// </summary>
        private void ChartSignalVerifyMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                double range_value = chart_signal_verify.ChartAreas[0].AxisX.PixelPositionToValue(e.Location.X);
                double level_value = chart_signal_verify.ChartAreas[0].AxisY.PixelPositionToValue(e.Location.Y);
                if ((range_value <= chart_signal_verify.ChartAreas[0].AxisX.Maximum) && (range_value >= chart_signal_verify.ChartAreas[0].AxisX.Minimum) &&
                    (level_value <= chart_signal_verify.ChartAreas[0].AxisY.Maximum) && (level_value >= chart_signal_verify.ChartAreas[0].AxisY.Minimum))
                {
                    tooltip.Show(string.Format("Range = {0:0.00}m\r\nLevel = {1:0.00}dB", range_value, level_value), chart_signal_verify, e.Location.X, e.Location.Y - 35);
                }
                else
                {
                    tooltip.RemoveAll();
                }
            }
            catch
            {
                tooltip.RemoveAll();
            }
        }

        /// <summary>
        /// Checking creates a CSV named after the port plus a timestamp. Its header has a
        /// temperature column only if polling was on when the file was opened. Unchecking closes
        /// and releases the file, which is how calibration_file_close ends logging.
        /// </summary>
        private void checkBox_save_calibration_file_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox_save_calibration_file.Checked)
            {
                calibration_data_file = System.IO.File.CreateText(String.Format("{0}_result_{1:yyyy-MM-dd_HH_mm_ss}.csv", serial_port.PortName, DateTime.Now));
                if(temperature_poll)
                    calibration_data_file.WriteLine("Time, Macro value, Micro value, Presence state, Temperature");
                else
                    calibration_data_file.WriteLine("Time, Macro value, Micro value, Presence state");
            }
            else
            {
                calibration_data_file.Close();
                calibration_data_file = null;
            }
        }
        /// <summary>
        /// Bare newlines become the platform newline, so pasted text keeps its line breaks.
        /// </summary>
        private void button_copy_calibrate_log_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(richTextBox_calibrate.Text.Replace("\n", Environment.NewLine));
        }

        /// <summary>
        /// A radio button cannot be unchecked by clicking it, so the click toggles the flag and
        /// sets Checked from it. Turning polling off clears the shown value.
        /// </summary>
        private void radioButton_temperature_Click(object sender, EventArgs e)
        {
            temperature_poll =! temperature_poll;
            radioButton_temperature.Checked = temperature_poll;
            if(!temperature_poll)
                radioButton_temperature.Text = "Temperature: ";
        }

        /// <summary>
        /// Designer disposal of the component container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl tabControl_main;
        private System.Windows.Forms.TabPage tabPage_config;
        private System.Windows.Forms.Label label_param;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox comboBox_item;
        private System.Windows.Forms.Button button_get;
        private System.Windows.Forms.TabPage tabPage_presence_event;
        private System.Windows.Forms.Label label_distance;
        private System.Windows.Forms.Label label_event;
        private System.Windows.Forms.Label label_time;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ComboBox comboBox_comport;
        private System.Windows.Forms.Button button_com;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_status;
        private System.Windows.Forms.TextBox textBox_command;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button button_set;
        private System.Windows.Forms.ComboBox comboBox_param;
        private System.Windows.Forms.TextBox textBox_ack;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBox_event;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TabPage tabPage_counter_event;
        private System.Windows.Forms.RadioButton radioButton_temperature;
        private System.Windows.Forms.Label label_calibrate;
        private System.Windows.Forms.RichTextBox richTextBox_calibrate;
        private System.Windows.Forms.Label label_micro_threshold;
        private System.Windows.Forms.Label label_macro_threshold;
        private System.Windows.Forms.TextBox textBox_ptest_result;
        private System.Windows.Forms.Label label_ptest_result;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_version;
        private System.Windows.Forms.Panel panel_top;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TabPage tabPage_fw_update;
        private System.Windows.Forms.Button button_flash;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button button_select;
        private System.Windows.Forms.TextBox textBox_file;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.PictureBox pictureBox_count_image;
        private System.Windows.Forms.GroupBox groupBox_counting_direction;
        private System.Windows.Forms.Button button_count_reset;
        private System.Windows.Forms.CheckBox checkBox_reverse;
        private System.Windows.Forms.GroupBox groupBox_sensor_orientation;
        private System.Windows.Forms.RadioButton radioButton_orientation_landscape;
        private System.Windows.Forms.RadioButton radioButton_orientation_portrait;
        private System.Windows.Forms.GroupBox groupBox_min_person_height;
        private System.Windows.Forms.Label label_min_person_height;
        private System.Windows.Forms.TrackBar trackBar_min_person_height;
        private System.Windows.Forms.Label label_out_count;
        private System.Windows.Forms.Label label_in_count;
        private System.Windows.Forms.TabPage tabPage_presence_calibrate;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Button button_copy_calibrate_log;
        private System.Windows.Forms.GroupBox groupBox_traffic_light_zone;
        private System.Windows.Forms.GroupBox groupBox_counter_sensitivity;
        private System.Windows.Forms.GroupBox groupBox_entrance_width;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel_counter_config;
        private System.Windows.Forms.GroupBox groupBox_ceiling_height;
        private System.Windows.Forms.TrackBar trackBar_ceiling_height;
        private System.Windows.Forms.TrackBar trackBar_entrance_width;
        private System.Windows.Forms.TrackBar trackBar_counter_sensitivity;
        private System.Windows.Forms.TrackBar trackBar_traffic_light_zone;
        private System.Windows.Forms.Label label_ceiling_height;
        private System.Windows.Forms.Label label_traffic_light_zone;
        private System.Windows.Forms.Label label_counter_sensitivity;
        private System.Windows.Forms.Label label_entrance_width;
        private System.Windows.Forms.GroupBox groupBox_sensor_position;
        private System.Windows.Forms.RadioButton radioButton_position_side;
        private System.Windows.Forms.RadioButton radioButton_position_ceiling;
        private System.Windows.Forms.Label label_presence_event_cal;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label label_counter_in;
        /// <summary>
        /// Created in the constructor only off Unix; null on Unix.
        /// </summary>
        private System.Windows.Forms.DataVisualization.Charting.Chart chart_micro;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart_macro;
        private System.Windows.Forms.CheckBox checkBox_save_calibration_file;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart_signal_verify;
        private System.Windows.Forms.TabPage tabPage_signal_verification;

        /// <summary>
        /// Designer layout. The constructor adds the charts, and form_app_update later removes and
        /// reinserts the app pages added here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_config_tool));
            this.tabControl_main = new System.Windows.Forms.TabControl();
            this.tabPage_config = new System.Windows.Forms.TabPage();
            this.label_ptest_result = new System.Windows.Forms.Label();
            this.textBox_ptest_result = new System.Windows.Forms.TextBox();
            this.radioButton_temperature = new System.Windows.Forms.RadioButton();
            this.textBox_ack = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBox_param = new System.Windows.Forms.ComboBox();
            this.button_set = new System.Windows.Forms.Button();
            this.textBox_command = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label_param = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.comboBox_item = new System.Windows.Forms.ComboBox();
            this.button_get = new System.Windows.Forms.Button();
            this.tabPage_presence_event = new System.Windows.Forms.TabPage();
            this.button_copy_calibrate_log = new System.Windows.Forms.Button();
            this.label_micro_threshold = new System.Windows.Forms.Label();
            this.label_macro_threshold = new System.Windows.Forms.Label();
            this.label_calibrate = new System.Windows.Forms.Label();
            this.richTextBox_calibrate = new System.Windows.Forms.RichTextBox();
            this.textBox_event = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label_distance = new System.Windows.Forms.Label();
            this.label_event = new System.Windows.Forms.Label();
            this.label_time = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPage_counter_event = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label_in_count = new System.Windows.Forms.Label();
            this.label_out_count = new System.Windows.Forms.Label();
            this.label_counter_in = new System.Windows.Forms.Label();
            this.pictureBox_count_image = new System.Windows.Forms.PictureBox();
            this.flowLayoutPanel_counter_config = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBox_sensor_position = new System.Windows.Forms.GroupBox();
            this.radioButton_position_side = new System.Windows.Forms.RadioButton();
            this.radioButton_position_ceiling = new System.Windows.Forms.RadioButton();
            this.groupBox_ceiling_height = new System.Windows.Forms.GroupBox();
            this.label_ceiling_height = new System.Windows.Forms.Label();
            this.trackBar_ceiling_height = new System.Windows.Forms.TrackBar();
            this.groupBox_min_person_height = new System.Windows.Forms.GroupBox();
            this.label_min_person_height = new System.Windows.Forms.Label();
            this.trackBar_min_person_height = new System.Windows.Forms.TrackBar();
            this.groupBox_entrance_width = new System.Windows.Forms.GroupBox();
            this.label_entrance_width = new System.Windows.Forms.Label();
            this.trackBar_entrance_width = new System.Windows.Forms.TrackBar();
            this.groupBox_traffic_light_zone = new System.Windows.Forms.GroupBox();
            this.label_traffic_light_zone = new System.Windows.Forms.Label();
            this.trackBar_traffic_light_zone = new System.Windows.Forms.TrackBar();
            this.groupBox_counter_sensitivity = new System.Windows.Forms.GroupBox();
            this.label_counter_sensitivity = new System.Windows.Forms.Label();
            this.trackBar_counter_sensitivity = new System.Windows.Forms.TrackBar();
            this.groupBox_sensor_orientation = new System.Windows.Forms.GroupBox();
            this.radioButton_orientation_landscape = new System.Windows.Forms.RadioButton();
            this.radioButton_orientation_portrait = new System.Windows.Forms.RadioButton();
            this.groupBox_counting_direction = new System.Windows.Forms.GroupBox();
            this.button_count_reset = new System.Windows.Forms.Button();
            this.checkBox_reverse = new System.Windows.Forms.CheckBox();
            this.tabPage_fw_update = new System.Windows.Forms.TabPage();
            this.button_flash = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.button_select = new System.Windows.Forms.Button();
            this.textBox_file = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tabPage_presence_calibrate = new System.Windows.Forms.TabPage();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.label_presence_event_cal = new System.Windows.Forms.Label();
            this.checkBox_save_calibration_file = new System.Windows.Forms.CheckBox();
            this.tabPage_signal_verification = new System.Windows.Forms.TabPage();
            this.label11 = new System.Windows.Forms.Label();
            this.comboBox_comport = new System.Windows.Forms.ComboBox();
            this.button_com = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel_status = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_version = new System.Windows.Forms.ToolStripStatusLabel();
            this.panel_top = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tabControl_main.SuspendLayout();
            this.tabPage_config.SuspendLayout();
            this.tabPage_presence_event.SuspendLayout();
            this.tabPage_counter_event.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_count_image)).BeginInit();
            this.flowLayoutPanel_counter_config.SuspendLayout();
            this.groupBox_sensor_position.SuspendLayout();
            this.groupBox_ceiling_height.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_ceiling_height)).BeginInit();
            this.groupBox_min_person_height.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_min_person_height)).BeginInit();
            this.groupBox_entrance_width.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_entrance_width)).BeginInit();
            this.groupBox_traffic_light_zone.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_traffic_light_zone)).BeginInit();
            this.groupBox_counter_sensitivity.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_counter_sensitivity)).BeginInit();
            this.groupBox_sensor_orientation.SuspendLayout();
            this.groupBox_counting_direction.SuspendLayout();
            this.tabPage_fw_update.SuspendLayout();
            this.tabPage_presence_calibrate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.panel_top.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl_main
            // 
            this.tabControl_main.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl_main.Controls.Add(this.tabPage_config);
            this.tabControl_main.Controls.Add(this.tabPage_presence_event);
            this.tabControl_main.Controls.Add(this.tabPage_counter_event);
            this.tabControl_main.Controls.Add(this.tabPage_fw_update);
            this.tabControl_main.Controls.Add(this.tabPage_presence_calibrate);
            this.tabControl_main.Controls.Add(this.tabPage_signal_verification);
            this.tabControl_main.Location = new System.Drawing.Point(12, 74);
            this.tabControl_main.Name = "tabControl_main";
            this.tabControl_main.SelectedIndex = 0;
            this.tabControl_main.Size = new System.Drawing.Size(1202, 605);
            this.tabControl_main.TabIndex = 0;
            this.tabControl_main.SelectedIndexChanged += new System.EventHandler(this.tab_changed);
            // 
            // tabPage_config
            // 
            this.tabPage_config.Controls.Add(this.label_ptest_result);
            this.tabPage_config.Controls.Add(this.textBox_ptest_result);
            this.tabPage_config.Controls.Add(this.radioButton_temperature);
            this.tabPage_config.Controls.Add(this.textBox_ack);
            this.tabPage_config.Controls.Add(this.label4);
            this.tabPage_config.Controls.Add(this.comboBox_param);
            this.tabPage_config.Controls.Add(this.button_set);
            this.tabPage_config.Controls.Add(this.textBox_command);
            this.tabPage_config.Controls.Add(this.label12);
            this.tabPage_config.Controls.Add(this.label_param);
            this.tabPage_config.Controls.Add(this.label6);
            this.tabPage_config.Controls.Add(this.comboBox_item);
            this.tabPage_config.Controls.Add(this.button_get);
            this.tabPage_config.Location = new System.Drawing.Point(4, 22);
            this.tabPage_config.Name = "tabPage_config";
            this.tabPage_config.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_config.Size = new System.Drawing.Size(1194, 579);
            this.tabPage_config.TabIndex = 0;
            this.tabPage_config.Text = "Config";
            this.tabPage_config.UseVisualStyleBackColor = true;
            // 
            // label_ptest_result
            // 
            this.label_ptest_result.AutoSize = true;
            this.label_ptest_result.Location = new System.Drawing.Point(18, 249);
            this.label_ptest_result.Name = "label_ptest_result";
            this.label_ptest_result.Size = new System.Drawing.Size(106, 13);
            this.label_ptest_result.TabIndex = 13;
            this.label_ptest_result.Text = "Production test result";
            // 
            // textBox_ptest_result
            // 
            this.textBox_ptest_result.Location = new System.Drawing.Point(20, 265);
            this.textBox_ptest_result.Name = "textBox_ptest_result";
            this.textBox_ptest_result.ReadOnly = true;
            this.textBox_ptest_result.Size = new System.Drawing.Size(375, 20);
            this.textBox_ptest_result.TabIndex = 12;
            // 
            // radioButton_temperature
            // 
            this.radioButton_temperature.AutoSize = true;
            this.radioButton_temperature.Location = new System.Drawing.Point(20, 219);
            this.radioButton_temperature.Name = "radioButton_temperature";
            this.radioButton_temperature.Size = new System.Drawing.Size(85, 17);
            this.radioButton_temperature.TabIndex = 11;
            this.radioButton_temperature.TabStop = true;
            this.radioButton_temperature.Text = "Temperature";
            this.radioButton_temperature.UseVisualStyleBackColor = true;
            this.radioButton_temperature.Click += new System.EventHandler(this.radioButton_temperature_Click);
            // 
            // textBox_ack
            // 
            this.textBox_ack.Location = new System.Drawing.Point(20, 189);
            this.textBox_ack.Name = "textBox_ack";
            this.textBox_ack.ReadOnly = true;
            this.textBox_ack.Size = new System.Drawing.Size(375, 20);
            this.textBox_ack.TabIndex = 10;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(18, 172);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(175, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Received command (Module -> PC)";
            // 
            // comboBox_param
            // 
            this.comboBox_param.FormattingEnabled = true;
            this.comboBox_param.Location = new System.Drawing.Point(21, 82);
            this.comboBox_param.Name = "comboBox_param";
            this.comboBox_param.Size = new System.Drawing.Size(145, 21);
            this.comboBox_param.TabIndex = 8;
            // 
            // button_set
            // 
            this.button_set.Location = new System.Drawing.Point(172, 82);
            this.button_set.Name = "button_set";
            this.button_set.Size = new System.Drawing.Size(75, 22);
            this.button_set.TabIndex = 7;
            this.button_set.Text = "Set";
            this.button_set.UseVisualStyleBackColor = true;
            this.button_set.Click += new System.EventHandler(this.button_set_Click);
            // 
            // textBox_command
            // 
            this.textBox_command.Location = new System.Drawing.Point(21, 134);
            this.textBox_command.Name = "textBox_command";
            this.textBox_command.ReadOnly = true;
            this.textBox_command.Size = new System.Drawing.Size(375, 20);
            this.textBox_command.TabIndex = 6;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(18, 118);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(151, 13);
            this.label12.TabIndex = 5;
            this.label12.Text = "Sent command (PC -> Module)";
            // 
            // label_param
            // 
            this.label_param.AutoSize = true;
            this.label_param.Location = new System.Drawing.Point(19, 66);
            this.label_param.Name = "label_param";
            this.label_param.Size = new System.Drawing.Size(61, 13);
            this.label_param.TabIndex = 4;
            this.label_param.Text = "FW version";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(19, 15);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(27, 13);
            this.label6.TabIndex = 3;
            this.label6.Text = "Item";
            // 
            // comboBox_item
            // 
            this.comboBox_item.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_item.FormattingEnabled = true;
            this.comboBox_item.Location = new System.Drawing.Point(21, 31);
            this.comboBox_item.Name = "comboBox_item";
            this.comboBox_item.Size = new System.Drawing.Size(148, 21);
            this.comboBox_item.TabIndex = 1;
            this.comboBox_item.SelectedIndexChanged += new System.EventHandler(this.set_item_changed);
            // 
            // button_get
            // 
            this.button_get.Location = new System.Drawing.Point(253, 82);
            this.button_get.Name = "button_get";
            this.button_get.Size = new System.Drawing.Size(75, 22);
            this.button_get.TabIndex = 0;
            this.button_get.Text = "Get";
            this.button_get.UseVisualStyleBackColor = true;
            this.button_get.Click += new System.EventHandler(this.button_get_Click);
            // 
            // tabPage_presence_event
            // 
            this.tabPage_presence_event.AutoScroll = true;
            this.tabPage_presence_event.Controls.Add(this.button_copy_calibrate_log);
            this.tabPage_presence_event.Controls.Add(this.label_micro_threshold);
            this.tabPage_presence_event.Controls.Add(this.label_macro_threshold);
            this.tabPage_presence_event.Controls.Add(this.label_calibrate);
            this.tabPage_presence_event.Controls.Add(this.richTextBox_calibrate);
            this.tabPage_presence_event.Controls.Add(this.textBox_event);
            this.tabPage_presence_event.Controls.Add(this.label5);
            this.tabPage_presence_event.Controls.Add(this.label_distance);
            this.tabPage_presence_event.Controls.Add(this.label_event);
            this.tabPage_presence_event.Controls.Add(this.label_time);
            this.tabPage_presence_event.Controls.Add(this.label3);
            this.tabPage_presence_event.Controls.Add(this.label2);
            this.tabPage_presence_event.Controls.Add(this.label1);
            this.tabPage_presence_event.Location = new System.Drawing.Point(4, 22);
            this.tabPage_presence_event.Name = "tabPage_presence_event";
            this.tabPage_presence_event.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_presence_event.Size = new System.Drawing.Size(1194, 579);
            this.tabPage_presence_event.TabIndex = 2;
            this.tabPage_presence_event.Text = "Presence event";
            this.tabPage_presence_event.UseVisualStyleBackColor = true;
            // 
            // button_copy_calibrate_log
            // 
            this.button_copy_calibrate_log.Location = new System.Drawing.Point(932, 499);
            this.button_copy_calibrate_log.Name = "button_copy_calibrate_log";
            this.button_copy_calibrate_log.Size = new System.Drawing.Size(112, 37);
            this.button_copy_calibrate_log.TabIndex = 12;
            this.button_copy_calibrate_log.Text = "Copy to clipboard";
            this.button_copy_calibrate_log.UseVisualStyleBackColor = true;
            this.button_copy_calibrate_log.Click += new System.EventHandler(this.button_copy_calibrate_log_Click);
            // 
            // label_micro_threshold
            // 
            this.label_micro_threshold.AutoSize = true;
            this.label_micro_threshold.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label_micro_threshold.Location = new System.Drawing.Point(252, 467);
            this.label_micro_threshold.Name = "label_micro_threshold";
            this.label_micro_threshold.Size = new System.Drawing.Size(197, 20);
            this.label_micro_threshold.TabIndex = 11;
            this.label_micro_threshold.Text = "Micro threshold: 100.00";
            this.label_micro_threshold.Visible = false;
            // 
            // label_macro_threshold
            // 
            this.label_macro_threshold.AutoSize = true;
            this.label_macro_threshold.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label_macro_threshold.Location = new System.Drawing.Point(22, 467);
            this.label_macro_threshold.Name = "label_macro_threshold";
            this.label_macro_threshold.Size = new System.Drawing.Size(203, 20);
            this.label_macro_threshold.TabIndex = 10;
            this.label_macro_threshold.Text = "Macro threshold: 100.00";
            this.label_macro_threshold.Visible = false;
            // 
            // label_calibrate
            // 
            this.label_calibrate.AutoSize = true;
            this.label_calibrate.Location = new System.Drawing.Point(540, 232);
            this.label_calibrate.Name = "label_calibrate";
            this.label_calibrate.Size = new System.Drawing.Size(93, 13);
            this.label_calibrate.TabIndex = 9;
            this.label_calibrate.Text = "Calibrate message";
            this.label_calibrate.Visible = false;
            // 
            // richTextBox_calibrate
            // 
            this.richTextBox_calibrate.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.richTextBox_calibrate.Location = new System.Drawing.Point(542, 248);
            this.richTextBox_calibrate.Name = "richTextBox_calibrate";
            this.richTextBox_calibrate.ReadOnly = true;
            this.richTextBox_calibrate.Size = new System.Drawing.Size(502, 245);
            this.richTextBox_calibrate.TabIndex = 8;
            this.richTextBox_calibrate.Text = "";
            this.richTextBox_calibrate.Visible = false;
            // 
            // textBox_event
            // 
            this.textBox_event.Location = new System.Drawing.Point(24, 428);
            this.textBox_event.Name = "textBox_event";
            this.textBox_event.ReadOnly = true;
            this.textBox_event.Size = new System.Drawing.Size(375, 20);
            this.textBox_event.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(22, 412);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(205, 13);
            this.label5.TabIndex = 6;
            this.label5.Text = "Received event command (Module -> PC)";
            // 
            // label_distance
            // 
            this.label_distance.AutoSize = true;
            this.label_distance.Font = new System.Drawing.Font("Microsoft Sans Serif", 90F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_distance.Location = new System.Drawing.Point(370, 77);
            this.label_distance.Name = "label_distance";
            this.label_distance.Size = new System.Drawing.Size(640, 135);
            this.label_distance.TabIndex = 5;
            this.label_distance.Text = "3.66 - 3.99";
            // 
            // label_event
            // 
            this.label_event.AutoSize = true;
            this.label_event.Font = new System.Drawing.Font("Microsoft Sans Serif", 85F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_event.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.label_event.Location = new System.Drawing.Point(2, 83);
            this.label_event.Name = "label_event";
            this.label_event.Size = new System.Drawing.Size(215, 128);
            this.label_event.TabIndex = 4;
            this.label_event.Text = "NA";
            // 
            // label_time
            // 
            this.label_time.AutoSize = true;
            this.label_time.Font = new System.Drawing.Font("Microsoft Sans Serif", 90F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_time.Location = new System.Drawing.Point(6, 265);
            this.label_time.Name = "label_time";
            this.label_time.Size = new System.Drawing.Size(226, 135);
            this.label_time.TabIndex = 3;
            this.label_time.Text = "NA";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 35F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(384, 18);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(289, 54);
            this.label3.TabIndex = 2;
            this.label3.Text = "Distance (m)";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 35F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(15, 18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(354, 54);
            this.label2.TabIndex = 1;
            this.label2.Text = "Presence Event";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 35F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(15, 217);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(195, 54);
            this.label1.TabIndex = 0;
            this.label1.Text = "Time (s)";
            // 
            // tabPage_counter_event
            // 
            this.tabPage_counter_event.BackColor = System.Drawing.Color.White;
            this.tabPage_counter_event.Controls.Add(this.tableLayoutPanel3);
            this.tabPage_counter_event.Controls.Add(this.flowLayoutPanel_counter_config);
            this.tabPage_counter_event.Location = new System.Drawing.Point(4, 22);
            this.tabPage_counter_event.Name = "tabPage_counter_event";
            this.tabPage_counter_event.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_counter_event.Size = new System.Drawing.Size(1194, 579);
            this.tabPage_counter_event.TabIndex = 3;
            this.tabPage_counter_event.Text = "Counter event";
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.pictureBox_count_image, 0, 0);
            this.tableLayoutPanel3.Location = new System.Drawing.Point(238, 6);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(950, 567);
            this.tableLayoutPanel3.TabIndex = 12;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 155F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this.label_in_count, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.label_out_count, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.label_counter_in, 1, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 490);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(944, 74);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // label_in_count
            // 
            this.label_in_count.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label_in_count.AutoSize = true;
            this.label_in_count.Font = new System.Drawing.Font("Microsoft Sans Serif", 36F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_in_count.Location = new System.Drawing.Point(205, 9);
            this.label_in_count.Name = "label_in_count";
            this.label_in_count.Size = new System.Drawing.Size(186, 55);
            this.label_in_count.TabIndex = 4;
            this.label_in_count.Text = "000000";
            this.label_in_count.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label_out_count
            // 
            this.label_out_count.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label_out_count.AutoSize = true;
            this.label_out_count.Font = new System.Drawing.Font("Microsoft Sans Serif", 36F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_out_count.Location = new System.Drawing.Point(552, 9);
            this.label_out_count.Name = "label_out_count";
            this.label_out_count.Size = new System.Drawing.Size(186, 55);
            this.label_out_count.TabIndex = 5;
            this.label_out_count.Text = "000000";
            this.label_out_count.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_counter_in
            // 
            this.label_counter_in.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label_counter_in.AutoSize = true;
            this.label_counter_in.Font = new System.Drawing.Font("Microsoft Sans Serif", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_counter_in.Location = new System.Drawing.Point(397, 17);
            this.label_counter_in.Name = "label_counter_in";
            this.label_counter_in.Size = new System.Drawing.Size(149, 39);
            this.label_counter_in.TabIndex = 6;
            this.label_counter_in.Text = "IN  OUT";
            this.label_counter_in.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox_count_image
            // 
            this.pictureBox_count_image.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox_count_image.Image = global::SytaTor.Properties.Resources.Go;
            this.pictureBox_count_image.Location = new System.Drawing.Point(3, 3);
            this.pictureBox_count_image.Name = "pictureBox_count_image";
            this.pictureBox_count_image.Size = new System.Drawing.Size(944, 481);
            this.pictureBox_count_image.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox_count_image.TabIndex = 0;
            this.pictureBox_count_image.TabStop = false;
            // 
            // flowLayoutPanel_counter_config
            // 
            this.flowLayoutPanel_counter_config.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.flowLayoutPanel_counter_config.AutoScroll = true;
            this.flowLayoutPanel_counter_config.Controls.Add(this.groupBox_sensor_position);
            this.flowLayoutPanel_counter_config.Controls.Add(this.groupBox_ceiling_height);
            this.flowLayoutPanel_counter_config.Controls.Add(this.groupBox_min_person_height);
            this.flowLayoutPanel_counter_config.Controls.Add(this.groupBox_entrance_width);
            this.flowLayoutPanel_counter_config.Controls.Add(this.groupBox_traffic_light_zone);
            this.flowLayoutPanel_counter_config.Controls.Add(this.groupBox_counter_sensitivity);
            this.flowLayoutPanel_counter_config.Controls.Add(this.groupBox_sensor_orientation);
            this.flowLayoutPanel_counter_config.Controls.Add(this.groupBox_counting_direction);
            this.flowLayoutPanel_counter_config.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel_counter_config.Location = new System.Drawing.Point(6, 7);
            this.flowLayoutPanel_counter_config.Name = "flowLayoutPanel_counter_config";
            this.flowLayoutPanel_counter_config.Size = new System.Drawing.Size(226, 566);
            this.flowLayoutPanel_counter_config.TabIndex = 11;
            this.flowLayoutPanel_counter_config.WrapContents = false;
            // 
            // groupBox_sensor_position
            // 
            this.groupBox_sensor_position.Controls.Add(this.radioButton_position_side);
            this.groupBox_sensor_position.Controls.Add(this.radioButton_position_ceiling);
            this.groupBox_sensor_position.Location = new System.Drawing.Point(3, 3);
            this.groupBox_sensor_position.Name = "groupBox_sensor_position";
            this.groupBox_sensor_position.Size = new System.Drawing.Size(200, 70);
            this.groupBox_sensor_position.TabIndex = 12;
            this.groupBox_sensor_position.TabStop = false;
            this.groupBox_sensor_position.Text = "Sensor position";
            // 
            // radioButton_position_side
            // 
            this.radioButton_position_side.AutoSize = true;
            this.radioButton_position_side.Location = new System.Drawing.Point(15, 47);
            this.radioButton_position_side.Name = "radioButton_position_side";
            this.radioButton_position_side.Size = new System.Drawing.Size(46, 17);
            this.radioButton_position_side.TabIndex = 1;
            this.radioButton_position_side.Text = "Side";
            this.radioButton_position_side.UseVisualStyleBackColor = true;
            this.radioButton_position_side.MouseClick += new System.Windows.Forms.MouseEventHandler(this.radioButton_position_side_MouseClick);
            // 
            // radioButton_position_ceiling
            // 
            this.radioButton_position_ceiling.AutoSize = true;
            this.radioButton_position_ceiling.Checked = true;
            this.radioButton_position_ceiling.Location = new System.Drawing.Point(15, 23);
            this.radioButton_position_ceiling.Name = "radioButton_position_ceiling";
            this.radioButton_position_ceiling.Size = new System.Drawing.Size(56, 17);
            this.radioButton_position_ceiling.TabIndex = 0;
            this.radioButton_position_ceiling.TabStop = true;
            this.radioButton_position_ceiling.Text = "Ceiling";
            this.radioButton_position_ceiling.UseVisualStyleBackColor = true;
            this.radioButton_position_ceiling.MouseClick += new System.Windows.Forms.MouseEventHandler(this.radioButton_position_ceiling_MouseClick);
            // 
            // groupBox_ceiling_height
            // 
            this.groupBox_ceiling_height.Controls.Add(this.label_ceiling_height);
            this.groupBox_ceiling_height.Controls.Add(this.trackBar_ceiling_height);
            this.groupBox_ceiling_height.Location = new System.Drawing.Point(3, 79);
            this.groupBox_ceiling_height.Name = "groupBox_ceiling_height";
            this.groupBox_ceiling_height.Size = new System.Drawing.Size(200, 74);
            this.groupBox_ceiling_height.TabIndex = 10;
            this.groupBox_ceiling_height.TabStop = false;
            this.groupBox_ceiling_height.Text = "Ceiling height (m)";
            // 
            // label_ceiling_height
            // 
            this.label_ceiling_height.AutoSize = true;
            this.label_ceiling_height.Location = new System.Drawing.Point(91, 51);
            this.label_ceiling_height.Name = "label_ceiling_height";
            this.label_ceiling_height.Size = new System.Drawing.Size(22, 13);
            this.label_ceiling_height.TabIndex = 15;
            this.label_ceiling_height.Text = "1.6";
            // 
            // trackBar_ceiling_height
            // 
            this.trackBar_ceiling_height.Location = new System.Drawing.Point(6, 18);
            this.trackBar_ceiling_height.Maximum = 30;
            this.trackBar_ceiling_height.Minimum = 8;
            this.trackBar_ceiling_height.Name = "trackBar_ceiling_height";
            this.trackBar_ceiling_height.Size = new System.Drawing.Size(188, 45);
            this.trackBar_ceiling_height.TabIndex = 7;
            this.trackBar_ceiling_height.Value = 16;
            this.trackBar_ceiling_height.ValueChanged += new System.EventHandler(this.trackBar_ceiling_height_changed);
            this.trackBar_ceiling_height.MouseCaptureChanged += new System.EventHandler(this.trackBar_ceiling_height_change_confirmed);
            // 
            // groupBox_min_person_height
            // 
            this.groupBox_min_person_height.Controls.Add(this.label_min_person_height);
            this.groupBox_min_person_height.Controls.Add(this.trackBar_min_person_height);
            this.groupBox_min_person_height.Location = new System.Drawing.Point(3, 159);
            this.groupBox_min_person_height.Name = "groupBox_min_person_height";
            this.groupBox_min_person_height.Size = new System.Drawing.Size(200, 74);
            this.groupBox_min_person_height.TabIndex = 0;
            this.groupBox_min_person_height.TabStop = false;
            this.groupBox_min_person_height.Text = "Min person height (m)";
            // 
            // label_min_person_height
            // 
            this.label_min_person_height.AutoSize = true;
            this.label_min_person_height.Location = new System.Drawing.Point(91, 51);
            this.label_min_person_height.Name = "label_min_person_height";
            this.label_min_person_height.Size = new System.Drawing.Size(22, 13);
            this.label_min_person_height.TabIndex = 2;
            this.label_min_person_height.Text = "1.0";
            // 
            // trackBar_min_person_height
            // 
            this.trackBar_min_person_height.BackColor = System.Drawing.Color.White;
            this.trackBar_min_person_height.Location = new System.Drawing.Point(6, 20);
            this.trackBar_min_person_height.Maximum = 20;
            this.trackBar_min_person_height.Name = "trackBar_min_person_height";
            this.trackBar_min_person_height.Size = new System.Drawing.Size(188, 45);
            this.trackBar_min_person_height.TabIndex = 1;
            this.trackBar_min_person_height.Value = 10;
            this.trackBar_min_person_height.ValueChanged += new System.EventHandler(this.trackBar_min_person_height_changed);
            this.trackBar_min_person_height.MouseCaptureChanged += new System.EventHandler(this.trackBar_min_person_height_change_confirmed);
            // 
            // groupBox_entrance_width
            // 
            this.groupBox_entrance_width.Controls.Add(this.label_entrance_width);
            this.groupBox_entrance_width.Controls.Add(this.trackBar_entrance_width);
            this.groupBox_entrance_width.Location = new System.Drawing.Point(3, 239);
            this.groupBox_entrance_width.Name = "groupBox_entrance_width";
            this.groupBox_entrance_width.Size = new System.Drawing.Size(200, 74);
            this.groupBox_entrance_width.TabIndex = 12;
            this.groupBox_entrance_width.TabStop = false;
            this.groupBox_entrance_width.Text = "Entrance width (m)";
            // 
            // label_entrance_width
            // 
            this.label_entrance_width.AutoSize = true;
            this.label_entrance_width.Location = new System.Drawing.Point(91, 51);
            this.label_entrance_width.Name = "label_entrance_width";
            this.label_entrance_width.Size = new System.Drawing.Size(22, 13);
            this.label_entrance_width.TabIndex = 15;
            this.label_entrance_width.Text = "1.6";
            // 
            // trackBar_entrance_width
            // 
            this.trackBar_entrance_width.Location = new System.Drawing.Point(6, 18);
            this.trackBar_entrance_width.Maximum = 30;
            this.trackBar_entrance_width.Minimum = 6;
            this.trackBar_entrance_width.Name = "trackBar_entrance_width";
            this.trackBar_entrance_width.Size = new System.Drawing.Size(188, 45);
            this.trackBar_entrance_width.TabIndex = 9;
            this.trackBar_entrance_width.Value = 16;
            this.trackBar_entrance_width.ValueChanged += new System.EventHandler(this.trackBar_entrance_width_changed);
            this.trackBar_entrance_width.MouseCaptureChanged += new System.EventHandler(this.trackBar_entrance_width_change_confirmed);
            // 
            // groupBox_traffic_light_zone
            // 
            this.groupBox_traffic_light_zone.Controls.Add(this.label_traffic_light_zone);
            this.groupBox_traffic_light_zone.Controls.Add(this.trackBar_traffic_light_zone);
            this.groupBox_traffic_light_zone.Location = new System.Drawing.Point(3, 319);
            this.groupBox_traffic_light_zone.Name = "groupBox_traffic_light_zone";
            this.groupBox_traffic_light_zone.Size = new System.Drawing.Size(200, 74);
            this.groupBox_traffic_light_zone.TabIndex = 14;
            this.groupBox_traffic_light_zone.TabStop = false;
            this.groupBox_traffic_light_zone.Text = "Traffic light zone (m)";
            // 
            // label_traffic_light_zone
            // 
            this.label_traffic_light_zone.AutoSize = true;
            this.label_traffic_light_zone.Location = new System.Drawing.Point(91, 51);
            this.label_traffic_light_zone.Name = "label_traffic_light_zone";
            this.label_traffic_light_zone.Size = new System.Drawing.Size(22, 13);
            this.label_traffic_light_zone.TabIndex = 16;
            this.label_traffic_light_zone.Text = "1.0";
            // 
            // trackBar_traffic_light_zone
            // 
            this.trackBar_traffic_light_zone.LargeChange = 2;
            this.trackBar_traffic_light_zone.Location = new System.Drawing.Point(6, 18);
            this.trackBar_traffic_light_zone.Name = "trackBar_traffic_light_zone";
            this.trackBar_traffic_light_zone.Size = new System.Drawing.Size(188, 45);
            this.trackBar_traffic_light_zone.TabIndex = 6;
            this.trackBar_traffic_light_zone.Value = 10;
            this.trackBar_traffic_light_zone.ValueChanged += new System.EventHandler(this.trackBar_traffic_light_zone_changed);
            this.trackBar_traffic_light_zone.MouseCaptureChanged += new System.EventHandler(this.trackBar_traffic_light_zone_change_confirmed);
            // 
            // groupBox_counter_sensitivity
            // 
            this.groupBox_counter_sensitivity.Controls.Add(this.label_counter_sensitivity);
            this.groupBox_counter_sensitivity.Controls.Add(this.trackBar_counter_sensitivity);
            this.groupBox_counter_sensitivity.Location = new System.Drawing.Point(3, 399);
            this.groupBox_counter_sensitivity.Name = "groupBox_counter_sensitivity";
            this.groupBox_counter_sensitivity.Size = new System.Drawing.Size(200, 74);
            this.groupBox_counter_sensitivity.TabIndex = 13;
            this.groupBox_counter_sensitivity.TabStop = false;
            this.groupBox_counter_sensitivity.Text = "Sensitivity";
            // 
            // label_counter_sensitivity
            // 
            this.label_counter_sensitivity.AutoSize = true;
            this.label_counter_sensitivity.Location = new System.Drawing.Point(91, 51);
            this.label_counter_sensitivity.Name = "label_counter_sensitivity";
            this.label_counter_sensitivity.Size = new System.Drawing.Size(22, 13);
            this.label_counter_sensitivity.TabIndex = 15;
            this.label_counter_sensitivity.Text = "0.5";
            // 
            // trackBar_counter_sensitivity
            // 
            this.trackBar_counter_sensitivity.LargeChange = 2;
            this.trackBar_counter_sensitivity.Location = new System.Drawing.Point(6, 18);
            this.trackBar_counter_sensitivity.Name = "trackBar_counter_sensitivity";
            this.trackBar_counter_sensitivity.Size = new System.Drawing.Size(188, 45);
            this.trackBar_counter_sensitivity.TabIndex = 8;
            this.trackBar_counter_sensitivity.Value = 5;
            this.trackBar_counter_sensitivity.ValueChanged += new System.EventHandler(this.trackBar_counter_sensitivity_changed);
            this.trackBar_counter_sensitivity.MouseCaptureChanged += new System.EventHandler(this.trackBar_counter_sensitivity_change_confirmed);
            // 
            // groupBox_sensor_orientation
            // 
            this.groupBox_sensor_orientation.Controls.Add(this.radioButton_orientation_landscape);
            this.groupBox_sensor_orientation.Controls.Add(this.radioButton_orientation_portrait);
            this.groupBox_sensor_orientation.Location = new System.Drawing.Point(3, 479);
            this.groupBox_sensor_orientation.Name = "groupBox_sensor_orientation";
            this.groupBox_sensor_orientation.Size = new System.Drawing.Size(200, 70);
            this.groupBox_sensor_orientation.TabIndex = 1;
            this.groupBox_sensor_orientation.TabStop = false;
            this.groupBox_sensor_orientation.Text = "Sensor orientation";
            // 
            // radioButton_orientation_landscape
            // 
            this.radioButton_orientation_landscape.AutoSize = true;
            this.radioButton_orientation_landscape.Location = new System.Drawing.Point(15, 47);
            this.radioButton_orientation_landscape.Name = "radioButton_orientation_landscape";
            this.radioButton_orientation_landscape.Size = new System.Drawing.Size(78, 17);
            this.radioButton_orientation_landscape.TabIndex = 1;
            this.radioButton_orientation_landscape.Text = "Landscape";
            this.radioButton_orientation_landscape.UseVisualStyleBackColor = true;
            this.radioButton_orientation_landscape.CheckedChanged += new System.EventHandler(this.radioButton_landscape_CheckedChanged);
            // 
            // radioButton_orientation_portrait
            // 
            this.radioButton_orientation_portrait.AutoSize = true;
            this.radioButton_orientation_portrait.Checked = true;
            this.radioButton_orientation_portrait.Location = new System.Drawing.Point(15, 23);
            this.radioButton_orientation_portrait.Name = "radioButton_orientation_portrait";
            this.radioButton_orientation_portrait.Size = new System.Drawing.Size(58, 17);
            this.radioButton_orientation_portrait.TabIndex = 0;
            this.radioButton_orientation_portrait.TabStop = true;
            this.radioButton_orientation_portrait.Text = "Portrait";
            this.radioButton_orientation_portrait.UseVisualStyleBackColor = true;
            this.radioButton_orientation_portrait.CheckedChanged += new System.EventHandler(this.radioButton_portrait_CheckedChanged);
            // 
            // groupBox_counting_direction
            // 
            this.groupBox_counting_direction.Controls.Add(this.button_count_reset);
            this.groupBox_counting_direction.Controls.Add(this.checkBox_reverse);
            this.groupBox_counting_direction.Location = new System.Drawing.Point(3, 555);
            this.groupBox_counting_direction.Name = "groupBox_counting_direction";
            this.groupBox_counting_direction.Size = new System.Drawing.Size(200, 88);
            this.groupBox_counting_direction.TabIndex = 2;
            this.groupBox_counting_direction.TabStop = false;
            this.groupBox_counting_direction.Text = "Counting";
            // 
            // button_count_reset
            // 
            this.button_count_reset.Location = new System.Drawing.Point(70, 51);
            this.button_count_reset.Name = "button_count_reset";
            this.button_count_reset.Size = new System.Drawing.Size(59, 23);
            this.button_count_reset.TabIndex = 3;
            this.button_count_reset.Text = "Reset";
            this.button_count_reset.UseVisualStyleBackColor = true;
            this.button_count_reset.Click += new System.EventHandler(this.button_count_reset_Click);
            // 
            // checkBox_reverse
            // 
            this.checkBox_reverse.AutoSize = true;
            this.checkBox_reverse.Location = new System.Drawing.Point(15, 28);
            this.checkBox_reverse.Name = "checkBox_reverse";
            this.checkBox_reverse.Size = new System.Drawing.Size(66, 17);
            this.checkBox_reverse.TabIndex = 0;
            this.checkBox_reverse.Text = "Reverse";
            this.checkBox_reverse.UseVisualStyleBackColor = true;
            this.checkBox_reverse.CheckedChanged += new System.EventHandler(this.checkBox_reverse_CheckedChanged);
            // 
            // tabPage_fw_update
            // 
            this.tabPage_fw_update.Controls.Add(this.button_flash);
            this.tabPage_fw_update.Controls.Add(this.progressBar);
            this.tabPage_fw_update.Controls.Add(this.button_select);
            this.tabPage_fw_update.Controls.Add(this.textBox_file);
            this.tabPage_fw_update.Controls.Add(this.label7);
            this.tabPage_fw_update.Location = new System.Drawing.Point(4, 22);
            this.tabPage_fw_update.Name = "tabPage_fw_update";
            this.tabPage_fw_update.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_fw_update.Size = new System.Drawing.Size(1194, 579);
            this.tabPage_fw_update.TabIndex = 4;
            this.tabPage_fw_update.Text = "Firmware update";
            this.tabPage_fw_update.UseVisualStyleBackColor = true;
            // 
            // button_flash
            // 
            this.button_flash.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.button_flash.Location = new System.Drawing.Point(20, 106);
            this.button_flash.Name = "button_flash";
            this.button_flash.Size = new System.Drawing.Size(306, 51);
            this.button_flash.TabIndex = 9;
            this.button_flash.Text = "Flash";
            this.button_flash.UseVisualStyleBackColor = true;
            this.button_flash.Click += new System.EventHandler(this.button_flash_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(20, 74);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(306, 25);
            this.progressBar.TabIndex = 8;
            // 
            // button_select
            // 
            this.button_select.Location = new System.Drawing.Point(251, 31);
            this.button_select.Name = "button_select";
            this.button_select.Size = new System.Drawing.Size(75, 22);
            this.button_select.TabIndex = 7;
            this.button_select.Text = "Select";
            this.button_select.UseVisualStyleBackColor = true;
            this.button_select.Click += new System.EventHandler(this.button_select_Click);
            // 
            // textBox_file
            // 
            this.textBox_file.Location = new System.Drawing.Point(20, 33);
            this.textBox_file.Name = "textBox_file";
            this.textBox_file.Size = new System.Drawing.Size(225, 20);
            this.textBox_file.TabIndex = 6;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(18, 18);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(61, 13);
            this.label7.TabIndex = 5;
            this.label7.Text = "bin file path";
            // 
            // tabPage_presence_calibrate
            // 
            this.tabPage_presence_calibrate.Controls.Add(this.splitContainer1);
            this.tabPage_presence_calibrate.Location = new System.Drawing.Point(4, 22);
            this.tabPage_presence_calibrate.Name = "tabPage_presence_calibrate";
            this.tabPage_presence_calibrate.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_presence_calibrate.Size = new System.Drawing.Size(1194, 579);
            this.tabPage_presence_calibrate.TabIndex = 5;
            this.tabPage_presence_calibrate.Text = "Presence calibration";
            this.tabPage_presence_calibrate.UseVisualStyleBackColor = true;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(6, 7);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.label_presence_event_cal);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.checkBox_save_calibration_file);
            this.splitContainer1.Size = new System.Drawing.Size(1182, 566);
            this.splitContainer1.SplitterDistance = 281;
            this.splitContainer1.TabIndex = 2;
            // 
            // label_presence_event_cal
            // 
            this.label_presence_event_cal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label_presence_event_cal.AutoSize = true;
            this.label_presence_event_cal.Font = new System.Drawing.Font("Microsoft Sans Serif", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_presence_event_cal.Location = new System.Drawing.Point(1079, 3);
            this.label_presence_event_cal.Name = "label_presence_event_cal";
            this.label_presence_event_cal.Size = new System.Drawing.Size(57, 42);
            this.label_presence_event_cal.TabIndex = 1;
            this.label_presence_event_cal.Text = "---";
            // 
            // checkBox_save_calibration_file
            // 
            this.checkBox_save_calibration_file.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBox_save_calibration_file.AutoSize = true;
            this.checkBox_save_calibration_file.Location = new System.Drawing.Point(1105, 264);
            this.checkBox_save_calibration_file.Name = "checkBox_save_calibration_file";
            this.checkBox_save_calibration_file.Size = new System.Drawing.Size(77, 17);
            this.checkBox_save_calibration_file.TabIndex = 0;
            this.checkBox_save_calibration_file.Text = "save to file";
            this.checkBox_save_calibration_file.UseVisualStyleBackColor = true;
            this.checkBox_save_calibration_file.CheckedChanged += new System.EventHandler(this.checkBox_save_calibration_file_CheckedChanged);
            // 
            // tabPage_signal_verification
            // 
            this.tabPage_signal_verification.Location = new System.Drawing.Point(4, 22);
            this.tabPage_signal_verification.Name = "tabPage_signal_verification";
            this.tabPage_signal_verification.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_signal_verification.Size = new System.Drawing.Size(1194, 579);
            this.tabPage_signal_verification.TabIndex = 6;
            this.tabPage_signal_verification.Text = "Signal verification";
            this.tabPage_signal_verification.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(6, 1);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(46, 13);
            this.label11.TabIndex = 2;
            this.label11.Text = "Comport";
            // 
            // comboBox_comport
            // 
            this.comboBox_comport.FormattingEnabled = true;
            this.comboBox_comport.Location = new System.Drawing.Point(8, 17);
            this.comboBox_comport.Name = "comboBox_comport";
            this.comboBox_comport.Size = new System.Drawing.Size(102, 21);
            this.comboBox_comport.TabIndex = 3;
            this.comboBox_comport.DropDown += new System.EventHandler(this.comport_check);
            // 
            // button_com
            // 
            this.button_com.Location = new System.Drawing.Point(116, 16);
            this.button_com.Name = "button_com";
            this.button_com.Size = new System.Drawing.Size(75, 23);
            this.button_com.TabIndex = 5;
            this.button_com.Text = "Connect";
            this.button_com.UseVisualStyleBackColor = true;
            this.button_com.Click += new System.EventHandler(this.button_connect_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel_status,
            this.toolStripStatusLabel_version});
            this.statusStrip1.Location = new System.Drawing.Point(0, 682);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1226, 22);
            this.statusStrip1.TabIndex = 6;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel_status
            // 
            this.toolStripStatusLabel_status.Name = "toolStripStatusLabel_status";
            this.toolStripStatusLabel_status.Size = new System.Drawing.Size(118, 17);
            this.toolStripStatusLabel_status.Text = "toolStripStatusLabel1";
            this.toolStripStatusLabel_status.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusLabel_version
            // 
            this.toolStripStatusLabel_version.AutoSize = false;
            this.toolStripStatusLabel_version.Name = "toolStripStatusLabel_version";
            this.toolStripStatusLabel_version.Size = new System.Drawing.Size(1093, 17);
            this.toolStripStatusLabel_version.Spring = true;
            this.toolStripStatusLabel_version.Text = "Ver: 1.0.0_a1 (12345678)";
            this.toolStripStatusLabel_version.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel_top
            // 
            this.panel_top.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_top.Controls.Add(this.pictureBox1);
            this.panel_top.Controls.Add(this.button_com);
            this.panel_top.Controls.Add(this.label11);
            this.panel_top.Controls.Add(this.comboBox_comport);
            this.panel_top.Location = new System.Drawing.Point(12, 13);
            this.panel_top.Name = "panel_top";
            this.panel_top.Size = new System.Drawing.Size(1202, 55);
            this.panel_top.TabIndex = 11;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Image = global::SytaTor.Properties.Resources.BRIRARA_LOGO_RGB;
            this.pictureBox1.Location = new System.Drawing.Point(1091, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(108, 49);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // Form_config_tool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1226, 704);
            this.Controls.Add(this.tabControl_main);
            this.Controls.Add(this.panel_top);
            this.Controls.Add(this.statusStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form_config_tool";
            this.Text = "Pelrebex Radar Module Config Software";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_Closed);
            this.tabControl_main.ResumeLayout(false);
            this.tabPage_config.ResumeLayout(false);
            this.tabPage_config.PerformLayout();
            this.tabPage_presence_event.ResumeLayout(false);
            this.tabPage_presence_event.PerformLayout();
            this.tabPage_counter_event.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_count_image)).EndInit();
            this.flowLayoutPanel_counter_config.ResumeLayout(false);
            this.groupBox_sensor_position.ResumeLayout(false);
            this.groupBox_sensor_position.PerformLayout();
            this.groupBox_ceiling_height.ResumeLayout(false);
            this.groupBox_ceiling_height.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_ceiling_height)).EndInit();
            this.groupBox_min_person_height.ResumeLayout(false);
            this.groupBox_min_person_height.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_min_person_height)).EndInit();
            this.groupBox_entrance_width.ResumeLayout(false);
            this.groupBox_entrance_width.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_entrance_width)).EndInit();
            this.groupBox_traffic_light_zone.ResumeLayout(false);
            this.groupBox_traffic_light_zone.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_traffic_light_zone)).EndInit();
            this.groupBox_counter_sensitivity.ResumeLayout(false);
            this.groupBox_counter_sensitivity.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_counter_sensitivity)).EndInit();
            this.groupBox_sensor_orientation.ResumeLayout(false);
            this.groupBox_sensor_orientation.PerformLayout();
            this.groupBox_counting_direction.ResumeLayout(false);
            this.groupBox_counting_direction.PerformLayout();
            this.tabPage_fw_update.ResumeLayout(false);
            this.tabPage_fw_update.PerformLayout();
            this.tabPage_presence_calibrate.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panel_top.ResumeLayout(false);
            this.panel_top.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Lets the user pick a firmware image. The caret moves to the end so the file name stays
        /// visible.
        /// </summary>
        private void button_select_Click(object sender, EventArgs e)
        {
            OpenFileDialog file_dialog = new OpenFileDialog();
            file_dialog.Filter = "Bin Files (.bin)|*.bin|All Files (*.*)|*.*";

            if (file_dialog.ShowDialog() == DialogResult.OK)
            {
                textBox_file.Text = file_dialog.FileName;
                textBox_file.SelectionStart = textBox_file.Text.Length;
            }
        }
        /// <summary>
        /// Set by button_flash_Click. Form_Closing aborts it if it is still running, and
        /// flash_firmware_send_command aborts it when a send fails.
        /// </summary>
        Thread fw_update_thread;
        /// <summary>
        /// Loads the whole image before touching the device, closes any calibration log, disables
        /// the UI and starts flash_firmware on a new thread. fw_update_exit_msg re-enables the UI.
        /// </summary>
        private void button_flash_Click(object sender, EventArgs e)
        {
            Byte[] file_bin = new Byte[0];
            try
            {
                file_bin = File.ReadAllBytes(textBox_file.Text);
            }
            catch
            {
                toolStripStatusLabel_status.Text = "Fail to open bin file";
                return;
            }

            // CSV logging stops because the calibration messages it records are not expected
            // during flashing.
            calibration_file_close();

            this.tabControl_main.Enabled = false;
            this.comboBox_comport.Enabled = false;
            this.button_com.Enabled = false;
            progressBar.Value = 0;
            progressBar.Update();
     
            fw_update_thread = new Thread(() => { flash_firmware(file_bin); });
            fw_update_thread.Start();
        }

        /// <summary>
        /// Restores the controls and shows a final status. Every return in flash_firmware goes
        /// through it.
        /// </summary>
        private void fw_update_exit_msg(string input)
        {
            Invoke((MethodInvoker)delegate {
                tabControl_main.Enabled = true;
                comboBox_comport.Enabled = true;
                button_com.Enabled = true;
                toolStripStatusLabel_status.Text = input;
            });
        }

        /// <summary>
        /// Closes the port, ignoring errors, then tries to reopen it every 500 ms, at most 10
        /// times. After the last failure it returns with the port still closed and nothing
        /// reported.
        /// </summary>
        private void com_reconnect()
        {
            try
            {
                serial_port.Close();
            }
            catch
            {

            }
            for (int i=0; i<10; i++)
            {
                Thread.Sleep(500);
                try
                {
                    serial_port.Open();
                }
                catch
                {
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Sends one command and waits for its reply, up to two attempts. Returns 1 when a frame
        /// with the same command byte arrives, the ACK result when an ACK names this command, or -1
        /// when neither comes within timeout_ms on either attempt.
        /// </summary>
        private int flash_firmware_send_command(Byte[] payload, int command_id, int timeout_ms)
        {
            Stopwatch timeout_timer = new Stopwatch();
            int result =0;
            for (int try_num = 0; try_num < 2; try_num++)
            {
                // send_command must run on the UI thread. A write failure disconnects and aborts
                // this flash thread, so no exit message follows; the disconnect resets the
                // controls itself.
                Invoke((MethodInvoker)delegate
                {
                    result = send_command(payload, command_id);
                    if (result < 0)
                    {
                        button_connect_Click(null, null);
                        fw_update_thread.Abort();
                    }
                });

                timeout_timer.Reset();
                timeout_timer.Start();

                // Polls every millisecond; command_handle raises ack_received on the receive
                // thread. Frames with an empty payload never reach command_handle, so they do not
                // end the wait.
                while (ack_received == false)
                {
                    Thread.Sleep(1);
                    if (timeout_timer.ElapsedMilliseconds > timeout_ms)
                    {
                        timeout_timer.Stop();
                        break;
                    }
                }
                if (ack_received == true)
                {
                    // A data reply such as the version text counts as success. An ACK for another
                    // command, or no reply, leads to a retry.
                    if (recv_command == command_id)
                    {
                        return 1;
                    }
                    else if (ack_command == command_id)
                        return ack_result;
                }
            }
            return -1;
        }

        /// <summary>
        /// Runs on its own thread. It enters the bootloader, reopens the port, confirms the
        /// bootloader's version text, erases, and writes 512-byte blocks with a progress update
        /// after each. It then verifies, exits, reopens the port and requests the version so the
        /// app layout is detected afresh. Any failed step stops with a message.
        /// </summary>
        private void flash_firmware(Byte[] file_fw)
        {
            Byte[] compare_bytes;
            Byte[] empty = new byte[0];

            int flash_index = 0;
            // The image must be a whole number of 512-byte blocks; a 65536-byte image gives 128
            // blocks.
            int flash_index_max = file_fw.Length / 512;
            if((file_fw.Length%512)!= 0)
            {
                fw_update_exit_msg("Bin file format invalid");
                return;
            }

            // Results of 0 and -1 both count as failure here.
            int recv_result = flash_firmware_send_command(boot_pattern, (int)command_list.CMD_ID_BOOT_ENTER, 500);
            
            if(recv_result<=0)
            {
                fw_update_exit_msg("Fail to enter bootloader mode");
                return;
            }
            // The port is closed and reopened before the bootloader check.
            com_reconnect();
            //enter bootloader check
            recv_result = flash_firmware_send_command(empty, (int)command_list.CMD_ID_VERSION, 500);
            if (recv_result <= 0)
            {
                fw_update_exit_msg("Fail to enter bootloader mode");
                return;
            }

            // The bootloader's version payload must begin with this marker text; recv_payload
            // still holds that reply.
            compare_bytes = Encoding.ASCII.GetBytes("IFXBOOT");
            if (!compare_bytes.SequenceEqual(recv_payload.Take(compare_bytes.Length)))
            {
                fw_update_exit_msg("Fail to enter bootloader mode");
                return;
            }

            // The whole flash is erased before any block is written.
            recv_result = flash_firmware_send_command(empty, (int)command_list.CMD_ID_ERASE_FLASH, 500);
            if (recv_result <= 0)
            {
                fw_update_exit_msg("Fail to erase flash");
                return;
            }


            Invoke((MethodInvoker)delegate
            {
                    toolStripStatusLabel_status.Text = "Flashing...0%";
            });

            while (flash_index < flash_index_max)
            {
                // Payload: a 4-byte block index, then 512 image bytes, 516 in all.
                Byte[] block_write = new byte[4 + 256 * 2];
                Array.Copy(BitConverter.GetBytes(flash_index), 0, block_write, 0, 4);
                Array.Copy(file_fw, flash_index * 512, block_write, 4, 512);

                // The first block gets 5 s to answer; later blocks get 1 s.
                if(flash_index == 0)
                    recv_result = flash_firmware_send_command(block_write, (int)command_list.CMD_ID_WRITE_FLASH, 5000);
                else
                    recv_result = flash_firmware_send_command(block_write, (int)command_list.CMD_ID_WRITE_FLASH, 1000);

                if (recv_result<=0)
                {
                    fw_update_exit_msg("Fail to write flash");
                    return;
                }

                flash_index++;
                Invoke((MethodInvoker)delegate ()
                {
                    // Percent written, truncated: after 32 of 128 blocks the bar shows 25.
                    progressBar.Value = (int)(((float)flash_index / flash_index_max) * 100.0);
                    toolStripStatusLabel_status.Text = string.Format("Flashing...{0}%", progressBar.Value);
                    progressBar.Update();
                });
            }

            // Verify distinguishes a missing reply (-1) from a negative result (0).
            recv_result = flash_firmware_send_command(empty, (int)command_list.CMD_ID_VERIFY_FLASH, 1000);
            if (recv_result <= 0)
            {
                if (recv_result < 0)
                    fw_update_exit_msg("Fail to verify flash");
                else
                    fw_update_exit_msg("Firmware flash content invalid");
                return;
            }

            
            recv_result = flash_firmware_send_command(empty, (int)command_list.CMD_ID_BOOT_EXIT, 500);
            if (recv_result <= 0)
            {
                fw_update_exit_msg("Fail to exit bootloader");
                return;
            }
            // Reopen after leaving the bootloader.
            com_reconnect();

            fw_update_exit_msg("Flashing finish and success");
            // The port stays connected after flashing, so its selector is disabled again.
            Invoke((MethodInvoker)delegate ()
            {
                comboBox_comport.Enabled = false;
            });
            // Set before the version request so its reply picks the new app layout and is kept out
            // of the tab display.
            connect_state = connection_status.FWUP_RECONNECT;
            Invoke((MethodInvoker)delegate ()
            {
                send_command(empty, (int)command_list.CMD_ID_VERSION);
            });
            
        }
        

        /// <summary>
        /// Rebuilds the counter settings column in a fixed order. The ceiling-height and
        /// min-person-height groups appear only when ceiling mounting is selected.
        /// </summary>
        private void update_counter_config_panel()
        {
            flowLayoutPanel_counter_config.Controls.Clear();
            flowLayoutPanel_counter_config.Controls.Add(groupBox_sensor_position);
            if(radioButton_position_ceiling.Checked)
            {
                flowLayoutPanel_counter_config.Controls.Add(groupBox_ceiling_height);
                flowLayoutPanel_counter_config.Controls.Add(groupBox_min_person_height);
            }
            flowLayoutPanel_counter_config.Controls.Add(groupBox_entrance_width);
            flowLayoutPanel_counter_config.Controls.Add(groupBox_traffic_light_zone);
            flowLayoutPanel_counter_config.Controls.Add(groupBox_counter_sensitivity);
            flowLayoutPanel_counter_config.Controls.Add(groupBox_sensor_orientation);
            flowLayoutPanel_counter_config.Controls.Add(groupBox_counting_direction);
        }
        /// <summary>
        /// Updates the label only, in tenths of a metre: bar value 16 shows 1.6. Device replies
        /// that set Value also land here, so nothing is sent from this handler.
        /// </summary>
        private void trackBar_ceiling_height_changed(object sender, EventArgs e)
        {
            label_ceiling_height.Text = string.Format("{0:0.0}", trackBar_ceiling_height.Value/10.0f);
        }
        /// <summary>
        /// Sends when mouse capture changes, as at the end of a drag, as a float in metres; value
        /// 25 sends 2.5.
        /// </summary>
        private void trackBar_ceiling_height_change_confirmed(object sender, EventArgs e)
        {
            Byte[] element = BitConverter.GetBytes(trackBar_ceiling_height.Value / 10.0f);
            send_command(element, (int)command_list.CMD_ID_COUNTER_CEILING_HEIGHT);
            toolStripStatusLabel_status.Text = string.Empty;
        }

        private void trackBar_min_person_height_changed(object sender, EventArgs e)
        {
            label_min_person_height.Text = string.Format("{0:0.0}", trackBar_min_person_height.Value/10.0f);
        }
        /// <summary>
        /// Same send pattern as ceiling height: bar value 12 sends 1.2.
        /// </summary>
        private void trackBar_min_person_height_change_confirmed(object sender, EventArgs e)
        {
            Byte[] element = BitConverter.GetBytes(trackBar_min_person_height.Value / 10.0f);
            send_command(element, (int)command_list.CMD_ID_COUNTER_MIN_PERSON_HEIGHT);
            toolStripStatusLabel_status.Text = string.Empty;
        }

        private void trackBar_entrance_width_changed(object sender, EventArgs e)
        {
            label_entrance_width.Text = string.Format("{0:0.0}", trackBar_entrance_width.Value / 10.0f);
        }
        /// <summary>
        /// Bar value 16 sends 1.6; the bar's minimum is 6.
        /// </summary>
        private void trackBar_entrance_width_change_confirmed(object sender, EventArgs e)
        {
            Byte[] element = BitConverter.GetBytes(trackBar_entrance_width.Value / 10.0f);
            send_command(element, (int)command_list.CMD_ID_COUNTER_ENTRANCE_WIDTH);
            toolStripStatusLabel_status.Text = string.Empty;
        }
        private void trackBar_traffic_light_zone_changed(object sender, EventArgs e)
        {
            label_traffic_light_zone.Text = string.Format("{0:0.0}", trackBar_traffic_light_zone.Value / 10.0f);
        }
        /// <summary>
        /// Bar steps 0 to 10 send 0.0 to 1.0.
        /// </summary>
        private void trackBar_traffic_light_zone_change_confirmed(object sender, EventArgs e)
        {
            Byte[] element = BitConverter.GetBytes(trackBar_traffic_light_zone.Value / 10.0f);
            send_command(element, (int)command_list.CMD_ID_COUNTER_TRAFFIC_LIGHT_ZONE);
            toolStripStatusLabel_status.Text = string.Empty;
        }
        private void trackBar_counter_sensitivity_changed(object sender, EventArgs e)
        {
            label_counter_sensitivity.Text = string.Format("{0:0.0}", trackBar_counter_sensitivity.Value / 10.0f);
        }
        /// <summary>
        /// Bar steps 0 to 10 send 0.0 to 1.0.
        /// </summary>
        private void trackBar_counter_sensitivity_change_confirmed(object sender, EventArgs e)
        {
            Byte[] element = BitConverter.GetBytes(trackBar_counter_sensitivity.Value / 10.0f);
            send_command(element, (int)command_list.CMD_ID_COUNTER_SENSITIVITY);
            toolStripStatusLabel_status.Text = string.Empty;
        }
        /// <summary>
        /// Rebuilds the panel so the height groups match, then sends 0 if ceiling is checked.
        /// </summary>
        private void radioButton_position_ceiling_MouseClick(object sender, EventArgs e)
        {
            update_counter_config_panel();
            Byte[] element = new Byte[1];
            if (radioButton_position_ceiling.Checked == true)
            {
                element[0] = 0x00;
                send_command(element, (int)command_list.CMD_ID_COUNTER_SENSOR_POSITION);
                toolStripStatusLabel_status.Text = string.Empty;
            }
        }
        /// <summary>
        /// Side mounting sends 1, and the rebuilt panel hides the height groups.
        /// </summary>
        private void radioButton_position_side_MouseClick(object sender, EventArgs e)
        {
            update_counter_config_panel();
            Byte[] element = new Byte[1];
            if (radioButton_position_side.Checked == true)
            {
                element[0] = 0x01;
                send_command(element, (int)command_list.CMD_ID_COUNTER_SENSOR_POSITION);
                toolStripStatusLabel_status.Text = string.Empty;
            }
        }

        /// <summary>
        /// Runs on every change of the portrait button, including changes made by a device reply,
        /// and sends 0 only when the button becomes checked. The landscape handler sends 1 the same
        /// way, so each switch sends one command.
        /// </summary>
        private void radioButton_portrait_CheckedChanged(object sender, EventArgs e)
        {
            Byte[] element = new Byte[1];
            if (radioButton_orientation_portrait.Checked == true)
            {
                element[0] = 0x00;
                send_command(element, (int)command_list.CMD_ID_COUNTER_ORIENTATION);
                toolStripStatusLabel_status.Text = string.Empty;
            }
        }

        private void radioButton_landscape_CheckedChanged(object sender, EventArgs e)
        {
            Byte[] element = new Byte[1];
            if (radioButton_orientation_landscape.Checked == true)
            {
                element[0] = 0x01;
                send_command(element, (int)command_list.CMD_ID_COUNTER_ORIENTATION);
                toolStripStatusLabel_status.Text = string.Empty;
            }
        }

        /// <summary>
        /// Sends 1 for reversed and 0 for normal on every change, including changes from device
        /// replies.
        /// </summary>
        private void checkBox_reverse_CheckedChanged(object sender, EventArgs e)
        {
            Byte[] element = new Byte[1];
            if (checkBox_reverse.Checked == true)
                element[0] = 0x01;
            else
                element[0] = 0x00;
            send_command(element, (int)command_list.CMD_ID_COUNTER_INOUT_REVERSE);
            toolStripStatusLabel_status.Text = string.Empty;
        }

        /// <summary>
        /// Sends eight zero bytes, two 32-bit zero totals; the ACK clears the labels.
        /// </summary>
        private void button_count_reset_Click(object sender, EventArgs e)
        {
            Byte[] element = new Byte[4 * 2];
            send_command(element, (int)command_list.CMD_ID_COUNTER_INOUT_COUNT);
            toolStripStatusLabel_status.Text = string.Empty;
        }
    }
}
