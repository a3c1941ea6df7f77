using System;
using System.Threading;
using System.Threading.Tasks;
using ESigner.ClientApp.Log;
using ESigner.ClientApp.Socket;

namespace ESigner.ClientApp
{
    /// <summary>
    /// Service chính của ESigner Client App
    /// </summary>
    public class ESignerService
    {
        /// <summary>
        /// The port is fixed, so web pages must connect to this same number, and only one instance
        /// can listen on it.
        /// </summary>
        private const int DEFAULT_PORT = 8765;
        private WebSocketServer _webSocketServer;
        private MainController _mainController;
        private bool _running = false;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Khởi động dịch vụ ESigner
        /// </summary>
        public async Task StartAsync()
        {
            try
            {
                // This is set before start-up; a start-up that throws and Shutdown clear it.
                _running = true;
                _cancellationTokenSource = new CancellationTokenSource();
                
                Logger.Info("ESignerService initialization started...");
                
                // Luôn chạy ở chế độ GUI
                Logger.Info("Starting GUI mode...");
                await StartGuiModeAsync();
                
                Logger.Info("ESignerService started successfully");
                return;
            }
            catch (Exception ex)
            {
                _running = false;
                // Đảm bảo lỗi được log rõ ràng
                Logger.Error($"Error in StartAsync: {ex}");
                // An exception from StartGuiModeAsync is logged there and again here, because both
                // methods log and rethrow.
                Logger.Error($"Exception Type: {ex.GetType().Name}");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"Stack Trace: {ex.StackTrace}");
                
                // Ném lại exception để main có thể xử lý
                throw;
            }
        }

        /// <summary>
        /// Khởi động ở chế độ GUI
        /// </summary>
        private async Task StartGuiModeAsync()
        {
            try
            {
                Logger.Info("Starting ESigner in GUI mode...");
                
                // Khởi tạo MainController với GUI
                Logger.Debug("Creating MainController...");
                // The controller gets this service so it can call back into Shutdown.
                _mainController = new MainController(this);
                
                // Hiển thị GUI 
                Logger.Debug("Showing GUI...");
                await _mainController.ShowAsync();
                
                // Khởi động WebSocket server
                Logger.Info("Starting WebSocket server...");
                // The server starts only after the GUI is shown, so it is always handed a
                // controller that already exists.
                if (await StartWebSocketServerAsync())
                    Logger.Info($"WebSocket server started on port: {DEFAULT_PORT}");
                Logger.Info("GUI mode initialization complete");
            }
            catch (Exception ex)
            {
                // Đảm bảo lỗi được log rõ ràng
                Logger.Error($"Error in StartGuiModeAsync: {ex}");
                Logger.Error($"Exception Type: {ex.GetType().Name}");
                Logger.Error($"Message: {ex.Message}");
                Logger.Error($"Stack Trace: {ex.StackTrace}");
                
                // Ném lại exception để StartAsync có thể xử lý
                throw;
            }
        }

        /// <summary>
        /// Khởi động WebSocket server
        /// </summary>
        private async Task<bool> StartWebSocketServerAsync()
        {
            try
            {
                // Luôn khởi động WebSocket server ở chế độ GUI
                _webSocketServer = new WebSocketServer(DEFAULT_PORT, _mainController);
                // The server is given the controller created above, so it always works on the same
                // window the user sees.
                await _webSocketServer.StartAsync(false);
                return true;
            }
            catch (Exception ex)
            {
                // A start failure is only logged here, not rethrown, so start-up carries on with
                // the GUI alone; false keeps the caller from logging the port as started.
                Logger.Error("Failed to start WebSocket server: " + ex.Message);
                Logger.Error(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Dừng dịch vụ
        /// </summary>
        public void Shutdown()
        {
            Logger.Info("Shutting down ESigner service...");
            _running = false;
            
            // Dừng WebSocket server nếu đang chạy
            if (_webSocketServer != null)
            {
                try
                {
                    // Each teardown step has its own try, so a failure stopping the server still
                    // lets the controller be cleaned up.
                    _webSocketServer.Stop();
                    Logger.Info("WebSocket server stopped");
                }
                catch (Exception ex)
                {
                    Logger.Error("Error stopping WebSocket server: " + ex.Message);
                }
            }
            
            // Dọn dẹp main controller
            if (_mainController != null)
            {
                try
                {
                    _mainController.Cleanup();
                    Logger.Info("Main controller cleaned up");
                }
                catch (Exception ex)
                {
                    Logger.Error("Error cleaning up main controller: " + ex.Message);
                }
            }
            
            // Cancellation comes after the server and controller are stopped, just before the
            // process exits.
            _cancellationTokenSource?.Cancel();
            
            Logger.Info("ESigner service shutdown complete");
            
            // Kết thúc ứng dụng
            Environment.Exit(0);
        }

        /// <summary>
        /// Phương thức Stop để WebSocketServer có thể gọi
        /// </summary>
        public void Stop()
        {
            // Stop and Shutdown behave the same, so either one ends the process.
            Shutdown();
        }

        /// <summary>
        /// Lấy MainController
        /// </summary>
        public MainController MainController => _mainController;

        /// <summary>
        /// Lấy WebSocketServer
        /// </summary>
        public WebSocketServer WebSocketServer => _webSocketServer;

        /// <summary>
        /// Lấy trạng thái service
        /// </summary>
        public bool IsRunning => _running;

        /// <summary>
        /// Lấy cổng server
        /// </summary>
        public int ServerPort => DEFAULT_PORT;
    }
}
