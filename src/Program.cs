using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bribenia.Audio;
using Bribenia.Audio.BASS;
using Bribenia.Audio.Services.AudioPlayerService;
using Bribenia.Config;
using Bribenia.Exporting;
using Bribenia.Forms;
using Bribenia.IPC;
using Bribenia.IPC.Messages;

namespace Bribenia {
    public static class Program {
        /// <summary>
        /// The loopback port on which the first instance listens for the files of later starts.
        /// </summary>
        private const ushort IPC_PORT = 47823;

        private const string SETTING_PREFIX = "Bribenia:";

        private static readonly AudioPlayerInfo[] AudioPlayers = { new BASSAudioPlayerInfo() };

        private static readonly string[] SoundFontExtensions = { ".sf2", ".sfz" };

        public static Version Version { get; } = typeof(Program).Assembly.GetName().Version;

        public static MwContext Context { get; set; }

        public static PlayerUI MainWindow { get; private set; }

        /// <summary>
        /// Normal start: the player window, or, where one already runs, hands the files to it.
        /// With -ExportWindow first, the export window for one track (see RunExportWindow).
        /// </summary>
        [STAThread]
        public static int Main(string[] args) {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length > 0 && args[0] == "-ExportWindow")
                return RunExportWindow(args.Skip(1).ToArray());

            using (var server = new IpcServer(IPC_PORT)) {
                if (server.Port == 0) {
                    HandOver(args);
                    return 0;
                }

                using (Context = CreateContext()) {
                    if (HasOpenedAudio(HandleFilesOpen(args)))
                        Context.Playback.Play();

                    MainWindow = new PlayerUI(Context);
                    server.OnMessage += OnIpcMessage;
                    server.StartThread();
                    Application.Run(MainWindow);

                    SaveSettings(Context);
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds the context over the first audio player whose libraries are all present, with
        /// its settings read from the configuration.
        /// </summary>
        public static MwContext CreateContext() {
            var context = new MwContext {
                Config = new RegistryConfig(),
                Playback = new PlaybackManager(AudioPlayers.First(p => p.MissingLibraries.Length == 0).CreateInstance()),
            };
            LoadSettings(context);
            return context;
        }

        /// <summary>
        /// Each bool and string setting of the context is stored as "Bribenia:&lt;property&gt;".
        /// </summary>
        private static IEnumerable<System.Reflection.PropertyInfo> Settings =>
            typeof(MwContext).GetProperties().Where(p => p.PropertyType == typeof(bool) || p.PropertyType == typeof(string));

        public static void LoadSettings(MwContext context) {
            foreach (var setting in Settings) {
                string name = SETTING_PREFIX + setting.Name;
                setting.SetValue(context, setting.PropertyType == typeof(bool)
                    ? context.Config.GetBoolean(name, (bool)setting.GetValue(context))
                    : (object)context.Config.GetString(name, (string)setting.GetValue(context)));
            }
            context.MidiDirectory = context.MidiDirectory ?? DefaultDirectory();
            context.SoundFontDirectory = context.SoundFontDirectory ?? DefaultDirectory();
            MwUpdate.DnsServer = context.Config.GetString(SETTING_PREFIX + "UpdateDnsServer", null);
        }

        public static void SaveSettings(MwContext context) {
            foreach (var setting in Settings)
                context.Config.SetValue(SETTING_PREFIX + setting.Name, setting.GetValue(context));
        }

        /// <summary>
        /// The user's music folder, or the home folder where there is none.
        /// </summary>
        private static string DefaultDirectory() {
            string music = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            return Directory.Exists(music) ? music : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        /// <summary>
        /// Soundfonts (.sf2, .sfz) replace the loaded ones; the other files become the playlist,
        /// whose first item is opened. A file that fails to open shows why.
        /// </summary>
        /// <returns>The track opened, or null.</returns>
        public static IAudioTrack HandleFilesOpen(params string[] paths) {
            paths = paths.Where(p => !string.IsNullOrEmpty(p)).ToArray();
            bool isSoundFont(string path) => SoundFontExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());
            try {
                string[] soundFonts = paths.Where(isSoundFont).ToArray();
                if (soundFonts.Length > 0)
                    Context.Playback.LoadSoundFonts(soundFonts);
                string[] tracks = paths.Where(p => !isSoundFont(p)).ToArray();
                return tracks.Length > 0 ? Context.Playback.OpenPlaylist(tracks) : null;
            }
            catch (AudioException e) {
                MessageBox.Show(MainWindow, e.Message, "Bribenia");
                return null;
            }
        }

        public static bool HasOpenedAudio(IAudioTrack track) => track != null;

        /// <summary>
        /// Runs on the server's thread; the work is done on the window's.
        /// </summary>
        private static void OnIpcMessage(IpcOpcode opcode, IpcMessage message) {
            MainWindow.Invoke(new Action(() => {
                if (message is OpenFileMessage openFile && HasOpenedAudio(HandleFilesOpen(openFile.Path)))
                    Context.Playback.Play();
                else if (message is FocusMainInstanceMessage)
                    MainWindow.ActivateAndRaise();
            }));
        }

        /// <summary>
        /// Sends each file to the first instance, then asks it to come to the front. The server
        /// takes one message per connection.
        /// </summary>
        private static void HandOver(string[] paths) {
            var messages = paths.Select(p => (IpcMessage)new OpenFileMessage(Path.GetFullPath(p)))
                .Concat(new[] { new FocusMainInstanceMessage() });
            foreach (var message in messages) {
                using (var client = new IpcClient(IPC_PORT))
                    client.Send(message);
            }
        }

        /// <summary>
        /// <c>-ExportWindow [-Speed x] [-SF font]... track</c>. Exit codes: 0 done, 513 any
        /// failure, 514 no player, 515 more than one track, 516 no track, 517 track missing, 518 a
        /// soundfont missing.
        /// </summary>
        private static int RunExportWindow(string[] args) {
            try {
                float speed = 1f;
                var soundFonts = new List<string>();
                var tracks = new List<string>();
                for (int i = 0; i < args.Length; i++) {
                    if (args[i] == "-Speed" && i + 1 < args.Length)
                        speed = float.Parse(args[++i]);
                    else if (args[i] == "-SF" && i + 1 < args.Length)
                        soundFonts.Add(args[++i]);
                    else
                        tracks.Add(args[i]);
                }

                IAudioPlayer player = null;
                try {
                    player = AudioPlayers.FirstOrDefault(p => p.MissingLibraries.Length == 0)?.CreateInstance();
                }
                catch (Exception) {
                }
                if (player == null)
                    return 514;

                using (player) {
                    if (tracks.Count > 1)
                        return 515;
                    if (tracks.Count == 0)
                        return 516;
                    if (!File.Exists(tracks[0]))
                        return 517;
                    if (soundFonts.Any(f => !File.Exists(f)))
                        return 518;

                    player.LoadSoundFonts(soundFonts.Select(f => new Uri(Path.GetFullPath(f))).ToArray());
                    var track = player.LoadTrack(tracks[0], true);
                    track.Speed = speed;
                    Application.Run(new ExportWindow(player, track));
                    return 0;
                }
            }
            catch (Exception) {
                return 513;
            }
        }

        /// <summary>
        /// Starts this program again (under Mono, through the runtime) with the arguments.
        /// </summary>
        /// <returns>The exit code when waiting, else the process id. Unix keeps only the low byte
        /// of an exit code, so there the export's 513-518 arrive as 1-6 and are given back as
        /// 513-518.</returns>
        public static int StartNew(string[] args, string fileName = null, string workingDirectory = null, bool wait = false,
            bool useShellExecute = false, bool createNoWindow = false) {
            bool onMono = Type.GetType("Mono.Runtime") != null && !RuntimeInfo.IsWinNT;
            string quote(string arg) => onMono ? "'" + arg.Replace("'", "'\\''") + "'" : "\"" + arg.Replace("\"", "\\\"") + "\"";
            string program = fileName ?? typeof(Program).Assembly.Location;
            string arguments = string.Join(" ", args.Select(quote));
            var info = new ProcessStartInfo {
                FileName = onMono ? Process.GetCurrentProcess().MainModule.FileName : program,
                Arguments = onMono ? quote(program) + " " + arguments : arguments,
                WorkingDirectory = workingDirectory ?? Environment.CurrentDirectory,
                UseShellExecute = useShellExecute,
                CreateNoWindow = createNoWindow,
            };
            using (var process = Process.Start(info)) {
                if (!wait)
                    return process.Id;
                process.WaitForExit();
                return onMono && process.ExitCode >= 1 && process.ExitCode <= 6 ? 512 + process.ExitCode : process.ExitCode;
            }
        }
    }
}
