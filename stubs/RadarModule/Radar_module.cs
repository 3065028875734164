// Stand-in for the radar sensor module, the device at the other end of the serial port. It is
// not the module's firmware: it keeps the settings in memory, answers the frames the config tool
// sends, and takes the world in front of the sensor from its console. It runs one app at a time,
// presence (default), counter or bootloader, named by its first argument; the second argument is
// its end of a virtual serial port (a socat pty pair).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace RadarModule
{
    class Radar_module
    {
        /// <summary>
        /// The command bytes this stand-in serves, as on the wire.
        /// </summary>
        enum command_list : byte
        {
            CMD_ID_VERSION = 0x00,
            CMD_ID_ACK = 0x02,
            CMD_ID_MAX_RANGE = 0x03,
            CMD_ID_SENSITIVITY = 0x04,
            CMD_ID_STATUS_CTRL = 0x05,
            CMD_ID_IN_EVENT = 0x06,
            CMD_ID_OUT_EVENT = 0x07,
            CMD_ID_RESET = 0x08,
            CMD_ID_GET_PRESENCE = 0x09,
            CMD_ID_PRESENCE_ON_OFF = 0x0A,
            CMD_ID_RFCW_TEST = 0x0B,
            CMD_ID_SELF_TEST = 0x0C,
            CMD_ID_TEMPERATURE = 0x0D,
            CMD_ID_SLEEP_MODE = 0x0E,
            CMD_ID_CALIBRATE_MODE = 0x0F,
            CMD_ID_CALIBRATE_VAL = 0x10,
            CMD_ID_CALIBRATE_RATE = 0x11,
            CMD_ID_COUNTER_ENTRANCE_WIDTH = 0x14,
            CMD_ID_COUNTER_ORIENTATION = 0x15,
            CMD_ID_COUNTER_INOUT_COUNT = 0x16,
            CMD_ID_COUNTER_INOUT_REVERSE = 0x17,
            CMD_ID_COUNTER_EVENT = 0x18,
            CMD_ID_COUNTER_SENSOR_POSITION = 0x19,
            CMD_ID_COUNTER_CEILING_HEIGHT = 0x1A,
            CMD_ID_COUNTER_MIN_PERSON_HEIGHT = 0x1B,
            CMD_ID_COUNTER_TRAFFIC_LIGHT_ZONE = 0x1C,
            CMD_ID_COUNTER_SENSITIVITY = 0x1D,
            CMD_ID_COUNTER_GPIO_MODE = 0x1E,
            CMD_ID_SIGNAL_VERIFY_MODE = 0x1F,
            CMD_ID_SIGNAL_VERIFY_VAL = 0x20,
            CMD_ID_MIN_RANGE = 0x30,
            CMD_ID_MACRO_THRESHOLD = 0x31,
            CMD_ID_MICRO_THRESHOLD = 0x32,
            CMD_ID_MACRO_VALID = 0x33,
            CMD_ID_MICRO_VALID = 0x34,
            CMD_ID_DETECT_MODE = 0x35,
            CMD_ID_MACRO_TRIG_RANGE = 0x36,
            CMD_ID_MACRO_TRIG_DELAY = 0x37,
            CMD_ID_PRESENCE_CHIRP_PER_FRAME = 0x38,
            CMD_ID_BOOT_ENTER = 0xF0,
            CMD_ID_ERASE_FLASH = 0xF1,
            CMD_ID_WRITE_FLASH = 0xF2,
            CMD_ID_VERIFY_FLASH = 0xF3,
            CMD_ID_BOOT_EXIT = 0xF4,
            CMD_ID_MCU_UNIQUEID = 0xF7
        };

        const Byte PACKET_HEADER = 0xD9;
        /// <summary>
        /// Longer declared payloads are taken for a false header; the largest frame sent is a
        /// 516-byte flash block.
        /// </summary>
        const int PAYLOAD_LENGTH_MAX = 1024;

        static readonly Byte[] boot_pattern = { 0x6D, 0x2B, 0x11, 0x2E, 0xAA, 0x45, 0xEE, 0xCD, 0x64, 0xDB, 0x37, 0xFB, 0x50, 0x74, 0xF8, 0x8E };

        static string app = "presence";
        static Dictionary<command_list, Byte[]> kept_values;
        static HashSet<int> failing_tests = new HashSet<int>();
        static Boolean asleep = false;
        static Boolean target_present = false;
        static float target_distance = 0;
        static Boolean calibrate_on = false;
        static Boolean signal_verify_on = false;
        static List<Byte> flash_image = new List<Byte>();
        static int next_block = 0;
        static float temperature = 25.0f;
        static Byte[] unique_id = new Byte[8];
        static Random random = new Random();
        static Stopwatch since_start = Stopwatch.StartNew();
        static FileStream port_in, port_out;
        static object write_lock = new object();
        static object state_lock = new object();

        static void Main(string[] args)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (args.Length < 2 || !new[] { "presence", "counter", "bootloader" }.Contains(args[0]))
            {
                Console.WriteLine("usage: RadarModule.exe presence|counter|bootloader <port>");
                Environment.Exit(2);
            }
            app = args[0];
            kept_values = default_values();
            random.NextBytes(unique_id);
            port_in = new FileStream(args[1], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            port_out = new FileStream(args[1], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);

            new Thread(read_port) { IsBackground = true }.Start();
            new Thread(stream_values) { IsBackground = true }.Start();
            Console.WriteLine("Radar module stand-in: {0} app on {1}", app, args[1]);
            print_commands();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lock (state_lock)
                {
                    console_command(line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
        }

        static Dictionary<command_list, Byte[]> default_values()
        {
            return new Dictionary<command_list, Byte[]>() {
                {command_list.CMD_ID_MAX_RANGE,                  BitConverter.GetBytes(2.0f) },
                {command_list.CMD_ID_MIN_RANGE,                  BitConverter.GetBytes(0.33f) },
                {command_list.CMD_ID_MACRO_THRESHOLD,            BitConverter.GetBytes(0.5f) },
                {command_list.CMD_ID_MICRO_THRESHOLD,            BitConverter.GetBytes(12.5f) },
                {command_list.CMD_ID_MACRO_VALID,                BitConverter.GetBytes(1.0f) },
                {command_list.CMD_ID_MICRO_VALID,                BitConverter.GetBytes(1.5f) },
                {command_list.CMD_ID_SENSITIVITY,                new Byte[] { 1 } },
                {command_list.CMD_ID_STATUS_CTRL,                new Byte[] { 1 } },
                {command_list.CMD_ID_DETECT_MODE,                new Byte[] { 0 } },
                {command_list.CMD_ID_MACRO_TRIG_RANGE,           new Byte[] { 1 } },
                {command_list.CMD_ID_MACRO_TRIG_DELAY,           new Byte[] { 3 } },
                {command_list.CMD_ID_PRESENCE_CHIRP_PER_FRAME,   new Byte[] { 4 } },
                {command_list.CMD_ID_PRESENCE_ON_OFF,            new Byte[] { 1 } },
                {command_list.CMD_ID_CALIBRATE_RATE,             new Byte[] { 1 } },
                {command_list.CMD_ID_COUNTER_GPIO_MODE,          new Byte[] { 0 } },
                {command_list.CMD_ID_COUNTER_ORIENTATION,        new Byte[] { 0 } },
                {command_list.CMD_ID_COUNTER_INOUT_REVERSE,      new Byte[] { 0 } },
                {command_list.CMD_ID_COUNTER_SENSOR_POSITION,    new Byte[] { 0 } },
                {command_list.CMD_ID_COUNTER_INOUT_COUNT,        new Byte[8] },
                {command_list.CMD_ID_COUNTER_ENTRANCE_WIDTH,     BitConverter.GetBytes(1.2f) },
                {command_list.CMD_ID_COUNTER_CEILING_HEIGHT,     BitConverter.GetBytes(2.5f) },
                {command_list.CMD_ID_COUNTER_MIN_PERSON_HEIGHT,  BitConverter.GetBytes(1.1f) },
                {command_list.CMD_ID_COUNTER_TRAFFIC_LIGHT_ZONE, BitConverter.GetBytes(0.3f) },
                {command_list.CMD_ID_COUNTER_SENSITIVITY,        BitConverter.GetBytes(0.7f) } };
        }

        /// <summary>
        /// The same CRC-16 as the config tool: polynomial 0x1021, start 0xFFFF.
        /// </summary>
        static UInt16 crc16(IList<Byte> src_data, int src_data_length)
        {
            UInt16 crc_value = 0xFFFF;
            for (int i = 0; i < src_data_length; i++)
            {
                crc_value = (UInt16)(((crc_value >> 8) & 0xFF) | ((crc_value << 8) & 0xFF00));
                crc_value ^= src_data[i];
                crc_value ^= (UInt16)((crc_value & 0xFF) >> 4);
                crc_value ^= (UInt16)((crc_value << 12) & 0xFFFF);
                crc_value ^= (UInt16)(((crc_value & 0xFF) << 5) & 0xFFFF);
            }
            return crc_value;
        }

        static void send_frame(command_list command, Byte[] payload)
        {
            List<Byte> packet = new List<Byte> { PACKET_HEADER, (Byte)command, (Byte)(payload.Length & 0xFF), (Byte)(payload.Length >> 8) };
            packet.AddRange(payload);
            UInt16 crc = crc16(packet, packet.Count);
            packet.Add((Byte)(crc & 0xFF));
            packet.Add((Byte)(crc >> 8));
            lock (write_lock)
            {
                port_out.Write(packet.ToArray(), 0, packet.Count);
                port_out.Flush();
            }
        }

        static void send_ack(command_list command, Boolean accepted)
        {
            send_frame(command_list.CMD_ID_ACK, new Byte[] { (Byte)command, (Byte)(accepted ? 1 : 0) });
        }

        static UInt64 time_ms()
        {
            return (UInt64)since_start.ElapsedMilliseconds;
        }

        /// <summary>
        /// Reads whatever arrives and hands on each whole frame with a good CRC. Bytes that do not
        /// start such a frame are dropped one at a time. While asleep, frames are dropped whole
        /// until a lone 0x00 byte wakes the module.
        /// </summary>
        static void read_port()
        {
            List<Byte> buffer = new List<Byte>();
            Byte[] chunk = new Byte[4096];
            while (true)
            {
                int count = port_in.Read(chunk, 0, chunk.Length);
                if (count <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                buffer.AddRange(chunk.Take(count));
                while (buffer.Count > 0)
                {
                    int frame_length = whole_frame_length(buffer);
                    if (frame_length == 0)
                        break;
                    if (asleep)
                    {
                        if (frame_length < 0 && buffer[0] == 0x00)
                            asleep = false;
                        buffer.RemoveRange(0, Math.Max(frame_length, 1));
                    }
                    else if (frame_length < 0)
                    {
                        buffer.RemoveAt(0);
                    }
                    else
                    {
                        command_list command = (command_list)buffer[1];
                        Byte[] payload = buffer.GetRange(4, frame_length - 6).ToArray();
                        buffer.RemoveRange(0, frame_length);
                        lock (state_lock)
                        {
                            handle_frame(command, payload);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The length of the valid frame at the start of the buffer, 0 while one may still be
        /// arriving, -1 when the first byte starts none.
        /// </summary>
        static int whole_frame_length(List<Byte> buffer)
        {
            if (buffer[0] != PACKET_HEADER)
                return -1;
            if (buffer.Count < 4)
                return 0;
            int payload_length = buffer[2] | (buffer[3] << 8);
            if (payload_length > PAYLOAD_LENGTH_MAX)
                return -1;
            if (buffer.Count < payload_length + 6)
                return 0;
            UInt16 crc_recv = (UInt16)(buffer[payload_length + 4] | (buffer[payload_length + 5] << 8));
            return crc16(buffer, payload_length + 4) == crc_recv ? payload_length + 6 : -1;
        }

        static void handle_frame(command_list command, Byte[] payload)
        {
            Console.WriteLine("received {0} [{1}]", command, payload.Length <= 16 ? BitConverter.ToString(payload) : payload.Length + " bytes");
            if (app == "bootloader")
            {
                handle_bootloader_frame(command, payload);
                return;
            }
            switch (command)
            {
                case command_list.CMD_ID_VERSION:
                    if (payload.Length == 0)
                        send_frame(command, Encoding.ASCII.GetBytes(app == "counter" ? "Radar Counter V2.1.0" : "Radar Presence V3.2.1"));
                    break;
                case command_list.CMD_ID_RESET:
                    send_ack(command, true);
                    kept_values = default_values();
                    break;
                case command_list.CMD_ID_GET_PRESENCE:
                    send_presence();
                    break;
                case command_list.CMD_ID_TEMPERATURE:
                    temperature += (float)(random.NextDouble() - 0.5) * 0.2f;
                    send_frame(command, BitConverter.GetBytes(temperature));
                    break;
                case command_list.CMD_ID_MCU_UNIQUEID:
                    send_frame(command, unique_id);
                    break;
                case command_list.CMD_ID_SELF_TEST:
                    if (payload.Length == 1)
                        send_ack(command, !failing_tests.Contains(payload[0]));
                    break;
                case command_list.CMD_ID_SLEEP_MODE:
                    send_ack(command, true);
                    asleep = true;
                    break;
                case command_list.CMD_ID_RFCW_TEST:
                    send_ack(command, payload.Length == 1 || payload.Length == 4);
                    break;
                case command_list.CMD_ID_CALIBRATE_MODE:
                case command_list.CMD_ID_SIGNAL_VERIFY_MODE:
                    if (payload.Length == 1)
                    {
                        send_ack(command, true);
                        if (command == command_list.CMD_ID_CALIBRATE_MODE)
                            calibrate_on = payload[0] == 1;
                        else
                            signal_verify_on = payload[0] == 1;
                    }
                    break;
                case command_list.CMD_ID_BOOT_ENTER:
                    Boolean pattern_match = payload.SequenceEqual(boot_pattern);
                    send_ack(command, pattern_match);
                    if (pattern_match)
                        restart("bootloader");
                    break;
                default:
                    if (kept_values.ContainsKey(command))
                        handle_kept_value(command, payload);
                    break;
            }
        }

        /// <summary>
        /// A read returns the kept value; a write of the right size and in range replaces it.
        /// </summary>
        static void handle_kept_value(command_list command, Byte[] payload)
        {
            if (payload.Length == 0)
            {
                send_frame(command, kept_values[command]);
                return;
            }
            Boolean accepted = payload.Length == write_size(command);
            if (accepted && payload.Length == 4)
                accepted = float_accepted(command, BitConverter.ToSingle(payload, 0));
            if (accepted && command == command_list.CMD_ID_CALIBRATE_RATE)
                accepted = payload[0] > 0;
            if (accepted)
            {
                // Int16 writes are read back as their low byte.
                kept_values[command] = payload.Length == 2 ? new Byte[] { payload[0] } : payload;
                // A threshold of its own makes the sensitivity a customised level.
                if (command == command_list.CMD_ID_MACRO_THRESHOLD || command == command_list.CMD_ID_MICRO_THRESHOLD)
                    kept_values[command_list.CMD_ID_SENSITIVITY] = new Byte[] { 4 };
            }
            send_ack(command, accepted);
        }

        static int write_size(command_list command)
        {
            switch (command)
            {
                case command_list.CMD_ID_COUNTER_INOUT_COUNT:
                    return 8;
                case command_list.CMD_ID_MACRO_TRIG_RANGE:
                case command_list.CMD_ID_MACRO_TRIG_DELAY:
                case command_list.CMD_ID_PRESENCE_CHIRP_PER_FRAME:
                    return 2;
                default:
                    return kept_values[command].Length == 4 ? 4 : 1;
            }
        }

        static Boolean float_accepted(command_list command, float value)
        {
            switch (command)
            {
                case command_list.CMD_ID_MAX_RANGE:
                case command_list.CMD_ID_MIN_RANGE:
                    return value > 0.0f && value <= 5.0f;
                case command_list.CMD_ID_COUNTER_ENTRANCE_WIDTH:
                case command_list.CMD_ID_COUNTER_CEILING_HEIGHT:
                    return value >= 0.5f && value <= 3.0f;
                case command_list.CMD_ID_COUNTER_MIN_PERSON_HEIGHT:
                    return value >= 0.5f && value <= 2.0f;
                case command_list.CMD_ID_COUNTER_TRAFFIC_LIGHT_ZONE:
                case command_list.CMD_ID_COUNTER_SENSITIVITY:
                    return value >= 0.0f && value <= 1.0f;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The bootloader serves its version, BOOT_ENTER (staying in the bootloader) and the flash commands only.
        /// </summary>
        static void handle_bootloader_frame(command_list command, Byte[] payload)
        {
            switch (command)
            {
                case command_list.CMD_ID_VERSION:
                    send_frame(command, Encoding.ASCII.GetBytes("IFXBOOT V1.0.4"));
                    break;
                case command_list.CMD_ID_BOOT_ENTER:
                    send_ack(command, payload.SequenceEqual(boot_pattern));
                    break;
                case command_list.CMD_ID_ERASE_FLASH:
                    flash_image.Clear();
                    next_block = 0;
                    send_ack(command, true);
                    break;
                case command_list.CMD_ID_WRITE_FLASH:
                    Boolean in_order = payload.Length == 516 && BitConverter.ToInt32(payload, 0) == next_block;
                    if (in_order)
                    {
                        flash_image.AddRange(payload.Skip(4));
                        next_block++;
                    }
                    send_ack(command, in_order);
                    break;
                case command_list.CMD_ID_VERIFY_FLASH:
                    send_ack(command, next_block > 0);
                    break;
                case command_list.CMD_ID_BOOT_EXIT:
                    send_ack(command, true);
                    restart(Encoding.ASCII.GetString(flash_image.ToArray()).Contains("Counter") ? "counter" : "presence");
                    break;
            }
        }

        static void restart(string new_app)
        {
            app = new_app;
            asleep = false;
            calibrate_on = false;
            signal_verify_on = false;
            Console.WriteLine("restarted into the {0} app", app);
        }

        static Boolean events_on()
        {
            return app != "bootloader" && kept_values[command_list.CMD_ID_PRESENCE_ON_OFF][0] != 0;
        }

        static void send_presence()
        {
            List<Byte> payload = new List<Byte>(BitConverter.GetBytes(time_ms()));
            if (target_present)
            {
                payload.AddRange(BitConverter.GetBytes(target_distance));
                payload.AddRange(BitConverter.GetBytes(0.25f));
                send_frame(command_list.CMD_ID_IN_EVENT, payload.ToArray());
            }
            else
                send_frame(command_list.CMD_ID_OUT_EVENT, payload.ToArray());
        }

        static void send_counter_event(int event_type)
        {
            List<Byte> payload = new List<Byte>(BitConverter.GetBytes(time_ms()));
            payload.Add((Byte)event_type);
            payload.AddRange(kept_values[command_list.CMD_ID_COUNTER_INOUT_COUNT]);
            if (events_on())
                send_frame(command_list.CMD_ID_COUNTER_EVENT, payload.ToArray());
        }

        /// <summary>
        /// Sends the calibration values (CALIBRATE_RATE messages a second) and the signal levels
        /// (two a second) while their modes are on.
        /// </summary>
        static void stream_values()
        {
            long next_calibrate = 0, next_signal = 0;
            while (true)
            {
                Thread.Sleep(20);
                lock (state_lock)
                {
                    long now = since_start.ElapsedMilliseconds;
                    if (calibrate_on && !asleep && now >= next_calibrate)
                    {
                        next_calibrate = now + 1000 / kept_values[command_list.CMD_ID_CALIBRATE_RATE][0];
                        float macro = (float)random.NextDouble() * (target_present ? 3.0f : 0.4f);
                        float micro = (float)random.NextDouble() * (target_present ? 40.0f : 10.0f);
                        send_frame(command_list.CMD_ID_CALIBRATE_VAL, Encoding.ASCII.GetBytes(string.Format("macro: {0:0.00}, micro: {1:0.00}", macro, micro)));
                    }
                    if (signal_verify_on && !asleep && now >= next_signal)
                    {
                        next_signal = now + 500;
                        send_frame(command_list.CMD_ID_SIGNAL_VERIFY_VAL, signal_levels());
                    }
                }
            }
        }

        /// <summary>
        /// Range-bin length 0.1 m over 5 m, a noise floor near -60 dB with a peak at the target.
        /// </summary>
        static Byte[] signal_levels()
        {
            const float range_bin_length = 0.1f;
            List<Byte> payload = new List<Byte>(BitConverter.GetBytes(range_bin_length));
            for (int i = 0; i < 50; i++)
            {
                float level = -60.0f + (float)random.NextDouble() * 3.0f;
                if (target_present)
                    level += 50.0f / (1.0f + Math.Abs(i * range_bin_length - target_distance) * 10.0f);
                payload.AddRange(BitConverter.GetBytes(level));
            }
            return payload.ToArray();
        }

        static void console_command(string[] words)
        {
            float distance;
            int number;
            string word = words.Length > 0 ? words[0] : string.Empty;
            if (word == "fail" && words.Length == 2 && int.TryParse(words[1], out number))
            {
                failing_tests.Add(number);
                Console.WriteLine("self test {0} will fail", number);
            }
            else if (app == "presence" && word == "in" && words.Length == 2 && float.TryParse(words[1], out distance))
            {
                target_present = true;
                target_distance = distance;
                if (events_on())
                    send_presence();
            }
            else if (app == "presence" && word == "out" && words.Length == 1)
            {
                target_present = false;
                if (events_on())
                    send_presence();
            }
            else if (app == "counter" && (word == "in" || word == "out") && words.Length == 1)
            {
                // While reverse is on a person walking in is counted out, and the other way round.
                Boolean counted_in = (word == "in") != (kept_values[command_list.CMD_ID_COUNTER_INOUT_REVERSE][0] != 0);
                Byte[] counts = kept_values[command_list.CMD_ID_COUNTER_INOUT_COUNT];
                int offset = counted_in ? 0 : 4;
                Array.Copy(BitConverter.GetBytes(BitConverter.ToInt32(counts, offset) + 1), 0, counts, offset, 4);
                send_counter_event(counted_in ? 0 : 1);
            }
            else if (app == "counter" && (word == "occupied" || word == "free") && words.Length == 1)
            {
                send_counter_event(word == "occupied" ? 2 : 3);
            }
            else
            {
                print_commands();
            }
        }

        static void print_commands()
        {
            if (app == "presence")
                Console.WriteLine("commands: in <distance m> | out | fail <self test number>");
            else if (app == "counter")
                Console.WriteLine("commands: in | out | occupied | free | fail <self test number>");
            else
                Console.WriteLine("commands: fail <self test number>");
        }
    }
}
