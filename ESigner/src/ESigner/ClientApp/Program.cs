/*
 * Starts the client as a single instance. A named system mutex turns away a second launch with a
 * warning box. The logger is then set up and the thread is checked for STA before ESignerService
 * is started and a Windows Forms message loop runs on the main thread. Startup errors are logged
 * in detail and end the process with exit code 1. If the GUI path fails, RunGuiMode waits on the
 * console until Ctrl+C and then hands the error back to Main's handler.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ESigner.ClientApp.Log;

namespace ESigner.ClientApp
{
    public class Program
    {
        /// <summary>
        /// Holds the named mutex for the whole run. Main's finally block is the only place that
        /// releases and disposes it.
        /// </summary>
        private static Mutex mutex;
        [STAThread]
        public static void Main(string[] args)
        {


            const string appName = "QuasaNo.ClientApp.Mutex";
            // Passing true asks for initial ownership. createdNew comes back false when a mutex of
            // this name already exists, which means another instance is running.
            mutex =new Mutex(true,appName,out var createdNew);

            // A second instance does not own the mutex. It only shows the warning and returns
            // before the try block, so the finally that releases the mutex never runs for it.
            if (!createdNew)
            {
                System.Windows.Forms.MessageBox.Show("QuasaNo Client zaten çalışıyor!", "Uyarı", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // Initialize logger
            LogManager.Initialize(200);

  

            // Ensure we're on STA thread for Windows Forms
            var apartmentState = Thread.CurrentThread.GetApartmentState();
            // Main carries [STAThread], so this branch is taken only when the thread arrives here
            // in another apartment state.
            if (apartmentState != ApartmentState.STA)
            {
                Logger.Info("Setting thread to STA mode...");
                Thread.CurrentThread.SetApartmentState(ApartmentState.STA);
            }

            try
            {
                Logger.Info("ESigner Service starting...");
                Logger.Debug($"Arguments: {string.Join(" ", args)}");
                Logger.Debug($"Current Directory: {Directory.GetCurrentDirectory()}");
                Logger.Debug($"Thread Apartment State: {Thread.CurrentThread.GetApartmentState()}");

                // Verify STA thread
                if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
                {
                    // Windows Forms controls and the message loop need an STA thread. A non-STA
                    // thread therefore ends the process after a key press instead of starting the
                    // GUI.
                    Logger.Error("ERROR: Thread is not STA. Windows Forms will not work properly.");
                    Console.WriteLine("Press any key to exit...");
                    Console.ReadKey();
                    Environment.Exit(1);
                }

                // RunGuiMode blocks until the message loop ends, so the finally below runs only at
                // shutdown or after a failure.
                RunGuiMode(new ESignerService());

            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to start ESigner service: {ex}");
                Logger.Error($"Exception Type: {ex.GetType().Name}");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"Stack Trace: {ex.StackTrace}");

                // The inner exception is logged separately because wrapped startup errors often
                // carry the real cause there.
                if (ex.InnerException != null)
                {
                    Logger.Error($"Inner Exception: {ex.InnerException}");
                }

                Logger.Info("\nTroubleshooting:");
                Logger.Info("1. Ensure project has <UseWindowsForms>true</UseWindowsForms> in .csproj");
                Logger.Info("2. Verify all dependencies are in the output directory");
                Logger.Info("3. Try running in headless mode with --headless");

                // ReadKey keeps a console window open so the logged details can be read before
                // Environment.Exit(1) ends the process.
                Console.WriteLine("\nPress any key to exit...");
                Console.ReadKey();
                Environment.Exit(1);
            }
            finally
            {
                // ReleaseMutex throws when the calling thread does not own the mutex. Release and
                // Dispose are therefore wrapped, and a failure is only logged as a warning.
                if (mutex != null)
                {
                    try
                    {
                        mutex.ReleaseMutex();
                        mutex.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning($"Error releasing mutex: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Sets the working directory to the executable's folder so relative paths resolve there.
        /// Starts the service synchronously, then blocks in Application.Run until the application
        /// exits.
        /// </summary>
        private static void RunGuiMode(ESignerService service)
        {
            try
            {
                Logger.Info("Starting GUI mode on STA thread...");


                // Set current directory
                Directory.SetCurrentDirectory(Path.GetDirectoryName(
                    System.Windows.Forms.Application.ExecutablePath));

                // Enable Windows Forms
                System.Windows.Forms.Application.EnableVisualStyles();
                // Windows Forms accepts SetCompatibleTextRenderingDefault only before the
                // application's first window is created. Both settings therefore come before the
                // service starts.
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                // Start the service
                service.StartAsync().GetAwaiter().GetResult();

                // Reached only after StartAsync has completed. GetResult blocks the STA thread and
                // rethrows the service's exception unwrapped into the catch below.
                Logger.Info("Service started successfully");
                Logger.Info("Starting Windows Forms message pump...");

                // Run the message pump
                System.Windows.Forms.Application.Run();
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in GUI mode: {ex}");
                Logger.Warning("GUI failed, attempting headless operation...");

                // Fallback to headless if GUI fails
                try
                {
                    // The fallback keeps the process alive with no GUI by waiting on an endless
                    // delay. Setting e.Cancel to true stops Ctrl+C from killing the process
                    // outright; it only cancels the token, so the shutdown can be logged.
                    var cts = new CancellationTokenSource();
                    Console.CancelKeyPress += (s, e) =>
                    {
                        e.Cancel = true;
                        cts.Cancel();
                    };

                    Console.WriteLine("Press Ctrl+C to stop...");
                    // When cancelled, Wait throws an AggregateException whose inner exception is a
                    // TaskCanceledException, which is an OperationCanceledException. The filter
                    // below catches exactly that case and lets any other exception pass.
                    Task.Delay(-1, cts.Token).Wait();
                }
                catch (AggregateException aex) when (aex.InnerException is OperationCanceledException)
                {
                    Logger.Info("Shutdown requested...");
                }
                // However the wait ended, the original GUI error is rethrown to Main's catch,
                // which logs it and exits with code 1.
                throw;
            }
        }
    }


    
}
