using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using ESigner.ClientApp;
using ESigner.ClientApp.Helpers;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace ESigner.Tests
{
    /// <summary>Test certificates and cards for the card-reader stand-in.</summary>
    public static class Pki
    {
        /// <summary>
        /// Serials start from the current UTC ticks and are incremented atomically, so certificates
        /// issued in one run never share a serial number, even when issued from parallel threads.
        /// </summary>
        private static long _serial = DateTime.UtcNow.Ticks;

        public static AsymmetricCipherKeyPair RsaKey()
        {
            var generator = GeneratorUtilities.GetKeyPairGenerator("RSA");
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return generator.GenerateKeyPair();
        }

        public static X509Certificate Issue(AsymmetricCipherKeyPair issuerKey, string issuer, AsymmetricKeyParameter subjectKey,
            string subject, bool ca = false, bool qualified = true, int validFromDays = -1, int validToDays = 365)
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(Interlocked.Increment(ref _serial)));
            generator.SetIssuerDN(new X509Name(issuer));
            generator.SetSubjectDN(new X509Name(subject));
            // validFromDays defaults to -1, which dates the start a day back so that a fresh
            // certificate is already valid. validToDays sets the end relative to now.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(validFromDays));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(validToDays));
            generator.SetPublicKey(subjectKey);
            // CA certificates get BasicConstraints with cA set to true. Other certificates get key
            // usage for digital signature and non-repudiation. Both extensions are marked
            // critical.
            if (ca)
                generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            else
                generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            // qualified adds a non-critical QCStatements extension holding one statement with the
            // identifier given.
            if (qualified)
                generator.AddExtension(X509Extensions.QCStatements, false,
                    new DerSequence((Asn1Encodable)new DerSequence((Asn1Encodable)new DerObjectIdentifier("0.4.0.1862.1.1"))));
            // The certificate is signed with SHA-256 and RSA by the issuer's private key. Passing
            // the subject's own key pair as issuer makes it self-signed, as for the CA.
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", issuerKey.Private));
        }

        /// <summary>Writes READER/card.p12: the key and its chain, certificates unencrypted, PIN as password.</summary>
        public static void WriteCard(string reader, AsymmetricCipherKeyPair key, string pin, params X509Certificate[] chain)
        {
            Directory.CreateDirectory(reader);
            // SetCertAlgorithm(null) leaves the certificates readable without the password, while
            // the key entry stays protected by the PIN.
            var store = new Pkcs12StoreBuilder().SetCertAlgorithm(null).Build();
            // The chain is stored with the key entry in the order given: the card certificate
            // first, then its CA.
            store.SetKeyEntry("card", new AsymmetricKeyEntry(key.Private), chain.Select(c => new X509CertificateEntry(c)).ToArray());
            using var file = File.Create(Path.Combine(reader, "card.p12"));
            store.Save(file, pin.ToCharArray(), new SecureRandom());
        }
    }

    /// <summary>
    /// The test world: a CA whose root the hub hands out, readers A-Card (a qualified card) and
    /// B-Empty, and the hub stand-in that the test command started (ESIGNER_HUB_URL, ESIGNER_HUB_DATA).
    /// </summary>
    public static class World
    {
        /// <summary>
        /// The password of A-Card's store. Tests that need a failed login use other digits.
        /// </summary>
        public const string Pin = "123456";
        public const string CaName = "CN=Test Root CA,O=ESigner Tests";
        public static readonly AsymmetricCipherKeyPair CaKey = Pki.RsaKey();
        /// <summary>
        /// A self-signed root valid for 3650 days, without QCStatements.
        /// </summary>
        public static readonly X509Certificate Ca = Pki.Issue(CaKey, CaName, CaKey.Public, CaName, ca: true, qualified: false, validToDays: 3650);
        public static readonly AsymmetricCipherKeyPair CardKey = Pki.RsaKey();
        /// <summary>
        /// Issued by the root and qualified by default. Tests verify signatures and
        /// signing-certificate attributes against this certificate.
        /// </summary>
        public static readonly X509Certificate CardCert = Pki.Issue(CaKey, CaName, CardKey.Public, "CN=Test Signer,SERIALNUMBER=12345678901");
        public static readonly string HubUrl = Environment.GetEnvironmentVariable("ESIGNER_HUB_URL") ?? "http://127.0.0.1:5181";
        public static readonly string HubData = Environment.GetEnvironmentVariable("ESIGNER_HUB_DATA") ?? Path.Combine(Path.GetTempPath(), "esigner-hub");
        public static readonly string AppFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A new folder per run keeps card files from earlier runs out of this one.
        /// </summary>
        public static readonly string Cards = Path.Combine(Path.GetTempPath(), $"esigner-cards-{Guid.NewGuid():N}");

        static World()
        {
            // A-Card holds the key with its two-certificate chain. B-Empty is a reader folder with
            // no card file.
            Pki.WriteCard(Path.Combine(Cards, "A-Card"), CardKey, Pin, CardCert, Ca);
            Directory.CreateDirectory(Path.Combine(Cards, "B-Empty"));
            // Set in this process's environment, so the client started later in the same process
            // can find the reader folders.
            Environment.SetEnvironmentVariable("ESIGNER_CARDS", Cards);
            // The system's certificate store knows the card's CA, so X509Chain builds the whole chain.
            using (var store = new System.Security.Cryptography.X509Certificates.X509Store(
                System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority,
                System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser))
            {
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
                store.Add(new System.Security.Cryptography.X509Certificates.X509Certificate2(Ca.GetEncoded()));
            }
            // The hub's data folder gets the root certificate and version 7. The client starts at
            // version 1, so its sync must fetch the root, and AppFixture waits until the version
            // reaches 7.
            Directory.CreateDirectory(Path.Combine(HubData, "rootcerts"));
            Directory.CreateDirectory(Path.Combine(HubData, "requests"));
            File.WriteAllBytes(Path.Combine(HubData, "rootcerts", "test-root-ca.cer"), Ca.GetEncoded());
            File.WriteAllText(Path.Combine(HubData, "rootcert-version.txt"), "7");
            var settings = AppSettings.CurrentSettings;
            settings.WebSocketUrl = HubUrl + "/signhub";
            settings.TimeStampUrl = HubUrl + "/tsa";
            settings.UpdateUrl = HubUrl + "/api/quasano/updates/check";
            settings.RootCertVersion = "1";
            AppSettings.SaveSettings();
        }

        /// <summary>Puts a request for the hub to hand out under CODE.</summary>
        public static void HubRequest(string code, string type, string requestType, string data = null, string fileName = null, string fileBase64 = null) =>
            File.WriteAllText(Path.Combine(HubData, "requests", code + ".json"), Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                Id = 5, DigitKey = code, Type = type, RequestType = requestType, Data = data, FileName = fileName, FileBase64 = fileBase64,
                TimeStamp = new { Url = HubUrl + "/tsa", UserId = 1, Password = "" }
            }));

        /// <summary>
        /// Completed files are named with the code, an underscore, any text and .json. A missing
        /// completed folder yields an empty array instead of an exception.
        /// </summary>
        public static string[] Completed(string code) =>
            Directory.Exists(Path.Combine(HubData, "completed"))
                ? Directory.GetFiles(Path.Combine(HubData, "completed"), code + "_*.json")
                : new string[0];
    }

    /// <summary>
    /// The program as Program.Main starts it: ESignerService on an STA thread with a message loop,
    /// under Xvfb. Message boxes are closed as they appear and their texts kept in Boxes.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public ESignerService Service { get; private set; }
        public Dashboard Dashboard { get; private set; }
        public readonly ConcurrentQueue<string> Boxes = new ConcurrentQueue<string>();
        private readonly Thread _ui;

        public AppFixture()
        {
            // Touching World.Cards runs World's static constructor first, so cards, settings and
            // the certificate store are ready before the client starts.
            _ = World.Cards;
            var ready = new ManualResetEventSlim();
            Exception failure = null;
            // The client runs on its own STA thread with a message loop, as in Main. Because it is
            // a background thread, it does not keep the test process alive.
            _ui = new Thread(() =>
            {
                try
                {
                    Service = new ESignerService();
                    Service.StartAsync().GetAwaiter().GetResult();
                    // StartAsync must have opened exactly one Dashboard; Single throws otherwise.
                    Dashboard = Application.OpenForms.OfType<Dashboard>().Single();
                    // A Windows Forms timer ticks on this thread every 100 ms. Modal message boxes
                    // pump messages in their own loop, so the timer can still close them.
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) => CloseBoxes();
                    timer.Start();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                // ready is set whether or not the start failed, so the constructor never waits
                // forever, and a failure is rethrown on the test thread.
                ready.Set();
                if (failure == null)
                    Application.Run();
            }) { IsBackground = true };
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.Start();
            ready.Wait();
            if (failure != null)
                throw failure;
            // The start connects to the hub and syncs the root certificates; five seconds after it
            // the dashboard checks for updates, which the tests let pass before they begin.
            var started = DateTime.UtcNow;
            // Start counts as done once the hub connection is up and the root certificate version
            // has reached the hub's 7.
            Wait(() => WebSocketHelper.IsConnected && AppSettings.CurrentSettings.RootCertVersion == "7", 30);
            // Then it sleeps until ten seconds after the start. If the wait took 3.2 s it sleeps
            // 6.8 s more; if it took over ten seconds it does not sleep.
            Thread.Sleep(Math.Max(0, 10000 - (int)(DateTime.UtcNow - started).TotalMilliseconds));
        }

        private void CloseBoxes()
        {
            // Finds the message box form type of the Mono Windows Forms implementation by its
            // private nested name. Its text and buttons are read from private fields.
            var boxType = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType() == boxType).ToList())
            {
                Boxes.Enqueue((string)boxType.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                var buttons = (MessageBoxButtons)boxType.GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                // Yes/No boxes are answered No and all others OK. Setting DialogResult closes the
                // modal box.
                box.DialogResult = buttons == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.OK;
            }
        }

        /// <summary>
        /// Invoke runs the delegate on the dashboard's UI thread, waits for it and returns its
        /// result.
        /// </summary>
        public T Ui<T>(Func<T> action) => (T)Dashboard.Invoke(action);

        public void Ui(Action action) => Dashboard.Invoke(action);

        /// <summary>
        /// Reads a private instance or static field by name. A wrong name gives a null FieldInfo
        /// and a NullReferenceException.
        /// </summary>
        public static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(target);

        /// <summary>
        /// Raises the control's Click, as a user's click does, whichever tab is shown; like a user,
        /// the test does not wait for what the click opens (a modal dialog, say).
        /// </summary>
        public void Click(string control) => Dashboard.BeginInvoke(new Action(() => typeof(Control)
            .GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Field<Control>(Dashboard, control), new object[] { EventArgs.Empty })));

        /// <summary>Waits for the next message box whose text holds PART, dropping the others.</summary>
        public string Box(string part, int seconds = 30)
        {
            // Boxes dequeued before the match are discarded for later calls. On timeout Wait
            // throws, so this never returns without a match.
            string found = null;
            Wait(() =>
            {
                while (Boxes.TryDequeue(out var text))
                    if (text.Contains(part)) { found = text; return true; }
                return false;
            }, seconds);
            return found;
        }

        /// <summary>The messages logged from now on.</summary>
        public static List<string> Logs()
        {
            var logs = new List<string>();
            // The handler stays subscribed for the rest of the run. The lock guards the list
            // against entries logged from several threads at once.
            ESigner.ClientApp.Log.LogManager.Instance.LogAdded += (s, e) => { lock (logs) logs.Add(e.Message); };
            return logs;
        }

        public static void Wait(Func<bool> condition, int seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            // Polls every 100 ms. On timeout the exception carries the last 25 log entries; with
            // 40 entries, Skip(15) keeps entries 16 to 40.
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    var logs = ESigner.ClientApp.Log.LogManager.Instance.GetLogs();
                    throw new TimeoutException($"Condition not met in {seconds} s; last log entries:\n" +
                        string.Join("\n", logs.Skip(Math.Max(0, logs.Count - 25)).Select(e => $"{e.Level} {e.Message}")));
                }
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// All classes in the app collection share one AppFixture, and so one client. xUnit runs the
    /// tests of a collection one after another.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>A web page's client of the local WebSocket API on 127.0.0.1:8765.</summary>
    public static class LocalApi
    {
        public static JObject Send(string text, string origin = null)
        {
            // Each message opens a fresh connection. The optional Origin header lets a test act as
            // a given web page.
            using var socket = new ClientWebSocket();
            if (origin != null)
                socket.Options.SetRequestHeader("Origin", origin);
            socket.ConnectAsync(new Uri("ws://127.0.0.1:8765"), CancellationToken.None).Wait();
            socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            using var received = new MemoryStream();
            var buffer = new byte[65536];
            WebSocketReceiveResult result;
            do
            {
                // Each receive may wait up to 120 s. The frames of one message are appended until
                // EndOfMessage.
                result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), new CancellationTokenSource(120000).Token).Result;
                received.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            // The whole answer is decoded as UTF-8 and parsed as one JSON object.
            return JObject.Parse(Encoding.UTF8.GetString(received.ToArray()));
        }

        public static JObject Send(object message, string origin = null) => Send(Newtonsoft.Json.JsonConvert.SerializeObject(message), origin);
    }

    public static class Gui
    {
        public static void Download(AppFixture app, string code)
        {
            // Selects tab 1, types the code and clicks the download picture, then waits for the
            // box that says the request was found.
            app.Ui(() => AppFixture.Field<TabControl>(app.Dashboard, "mainTabControl").SelectedIndex = 1);
            app.Ui(() => AppFixture.Field<TextBox>(app.Dashboard, "digitKeyTextBox").Text = code);
            app.Click("downloadPicture");
            Assert.NotNull(app.Box("İmza isteği bulundu"));
        }

        public static void EnterPin(AppFixture app, string pin)
        {
            app.Ui(() =>
            {
                var panel = AppFixture.Field<TableLayoutPanel>(app.Dashboard, "pinButtonsPanel");
                var buttons = panel.Controls.Cast<Button>().ToList();
                // C is pressed first, so each call sets the PIN from empty. A character with no
                // button on the pad makes Single throw.
                buttons.Single(b => b.Text == "C").PerformClick();
                foreach (var digit in pin)
                    buttons.Single(b => b.Text == digit.ToString()).PerformClick();
            });
        }
    }
}
