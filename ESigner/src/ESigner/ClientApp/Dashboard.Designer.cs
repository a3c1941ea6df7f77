namespace ESigner.ClientApp
{
    partial class Dashboard
    {
        private System.Windows.Forms.TabControl mainTabControl;
        private System.Windows.Forms.TabPage HomePage;
        private System.Windows.Forms.TabPage SignPage;
        private System.Windows.Forms.TabPage SettingsPage;
        private System.Windows.Forms.Panel statusBarPanel;
        private System.Windows.Forms.Panel connectionStatusPanel;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label connectionStatusLabel;
        private System.Windows.Forms.Label connectionStatusIndicator;
        private System.Windows.Forms.ProgressBar signProgressBar;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.GroupBox signGroupBox;
        private System.Windows.Forms.GroupBox pinGroup;
        private System.Windows.Forms.Label pinDisplayLabel;
        private System.Windows.Forms.Label pinLabel;
        private System.Windows.Forms.Label terminalLabel;
        private System.Windows.Forms.ComboBox slotComboBox;
        private System.Windows.Forms.Button signButton;
        private System.Windows.Forms.GroupBox downloadGroupBox;
        private System.Windows.Forms.Label digitKeyLabel;
        private System.Windows.Forms.TextBox digitKeyTextBox;
        private System.Windows.Forms.TabPage LogPage;
        private System.Windows.Forms.GroupBox logGroupBox;
        private System.Windows.Forms.ListBox logListBox;
        private System.Windows.Forms.Button openLogsFolder;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox signedGroupBox;
        private System.Windows.Forms.ListBox signedFilesListBox;
        private System.Windows.Forms.Button refreshLogsButton;
        private System.Windows.Forms.GroupBox homePageInfoGroupBox;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TabPage AboutPage;
        private System.Windows.Forms.PictureBox downloadPicture;
        private System.Windows.Forms.GroupBox aboutUsGroupBox;
        private System.Windows.Forms.Label aboutUsLabel;
        private System.Windows.Forms.Label aboutUsVersionLabel;
        private System.Windows.Forms.GroupBox settingsGroupBox;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label certificateLabelButton;
        private System.Windows.Forms.Label smartCardLabel;
        private System.Windows.Forms.Label appConnectionLabel;
        private System.Windows.Forms.Label serverConnectionLabel;
        private System.Windows.Forms.Label label11;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button connectServerButton;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Dashboard));
            mainTabControl = new System.Windows.Forms.TabControl();
            HomePage = new System.Windows.Forms.TabPage();
            groupBox1 = new System.Windows.Forms.GroupBox();
            updateButton = new System.Windows.Forms.Button();
            UpdateLicenseButton = new System.Windows.Forms.Button();
            updateCertificateButton = new System.Windows.Forms.Button();
            refreshSmartCardButton = new System.Windows.Forms.Button();
            connectAppButton = new System.Windows.Forms.Button();
            connectServerButton = new System.Windows.Forms.Button();
            homePageInfoGroupBox = new System.Windows.Forms.GroupBox();
            label26 = new System.Windows.Forms.Label();
            label25 = new System.Windows.Forms.Label();
            label24 = new System.Windows.Forms.Label();
            label23 = new System.Windows.Forms.Label();
            label22 = new System.Windows.Forms.Label();
            label20 = new System.Windows.Forms.Label();
            label19 = new System.Windows.Forms.Label();
            label18 = new System.Windows.Forms.Label();
            label17 = new System.Windows.Forms.Label();
            label14 = new System.Windows.Forms.Label();
            label11 = new System.Windows.Forms.Label();
            applicationVersionLabel = new System.Windows.Forms.Label();
            label15 = new System.Windows.Forms.Label();
            label16 = new System.Windows.Forms.Label();
            licenseFileLabel = new System.Windows.Forms.Label();
            label12 = new System.Windows.Forms.Label();
            label13 = new System.Windows.Forms.Label();
            certificateLabelButton = new System.Windows.Forms.Label();
            smartCardLabel = new System.Windows.Forms.Label();
            appConnectionLabel = new System.Windows.Forms.Label();
            serverConnectionLabel = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            label21 = new System.Windows.Forms.Label();
            SignPage = new System.Windows.Forms.TabPage();
            signedGroupBox = new System.Windows.Forms.GroupBox();
            signedFilesListBox = new System.Windows.Forms.ListBox();
            signGroupBox = new System.Windows.Forms.GroupBox();
            pinGroup = new System.Windows.Forms.GroupBox();
            pinDisplayLabel = new System.Windows.Forms.Label();
            pinLabel = new System.Windows.Forms.Label();
            terminalLabel = new System.Windows.Forms.Label();
            slotComboBox = new System.Windows.Forms.ComboBox();
            signButton = new System.Windows.Forms.Button();
            downloadGroupBox = new System.Windows.Forms.GroupBox();
            downloadPicture = new System.Windows.Forms.PictureBox();
            digitKeyLabel = new System.Windows.Forms.Label();
            digitKeyTextBox = new System.Windows.Forms.TextBox();
            LogPage = new System.Windows.Forms.TabPage();
            logGroupBox = new System.Windows.Forms.GroupBox();
            refreshLogsButton = new System.Windows.Forms.Button();
            openLogsFolder = new System.Windows.Forms.Button();
            logListBox = new System.Windows.Forms.ListBox();
            SettingsPage = new System.Windows.Forms.TabPage();
            settingsGroupBox = new System.Windows.Forms.GroupBox();
            startOptionCombobox = new System.Windows.Forms.ComboBox();
            serverOptionCombobox = new System.Windows.Forms.ComboBox();
            label10 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            AboutPage = new System.Windows.Forms.TabPage();
            aboutUsGroupBox = new System.Windows.Forms.GroupBox();
            aboutUsLabel = new System.Windows.Forms.Label();
            aboutUsVersionLabel = new System.Windows.Forms.Label();
            imageList1 = new System.Windows.Forms.ImageList(components);
            statusBarPanel = new System.Windows.Forms.Panel();
            statusLabel = new System.Windows.Forms.Label();
            connectionStatusPanel = new System.Windows.Forms.Panel();
            connectionStatusLabel = new System.Windows.Forms.Label();
            connectionStatusIndicator = new System.Windows.Forms.Label();
            signProgressBar = new System.Windows.Forms.ProgressBar();
            mainTabControl.SuspendLayout();
            HomePage.SuspendLayout();
            groupBox1.SuspendLayout();
            homePageInfoGroupBox.SuspendLayout();
            SignPage.SuspendLayout();
            signedGroupBox.SuspendLayout();
            signGroupBox.SuspendLayout();
            downloadGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)downloadPicture).BeginInit();
            LogPage.SuspendLayout();
            logGroupBox.SuspendLayout();
            SettingsPage.SuspendLayout();
            settingsGroupBox.SuspendLayout();
            AboutPage.SuspendLayout();
            aboutUsGroupBox.SuspendLayout();
            statusBarPanel.SuspendLayout();
            connectionStatusPanel.SuspendLayout();
            SuspendLayout();
            // 
            // mainTabControl
            // 
            mainTabControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            mainTabControl.Controls.Add(HomePage);
            mainTabControl.Controls.Add(SignPage);
            mainTabControl.Controls.Add(LogPage);
            mainTabControl.Controls.Add(SettingsPage);
            mainTabControl.Controls.Add(AboutPage);
            mainTabControl.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            mainTabControl.HotTrack = true;
            mainTabControl.ImageList = imageList1;
            mainTabControl.ItemSize = new System.Drawing.Size(100, 24);
            mainTabControl.Location = new System.Drawing.Point(0, 0);
            mainTabControl.Margin = new System.Windows.Forms.Padding(0);
            mainTabControl.Name = "mainTabControl";
            mainTabControl.RightToLeftLayout = true;
            mainTabControl.SelectedIndex = 0;
            mainTabControl.Size = new System.Drawing.Size(586, 390);
            mainTabControl.TabIndex = 0;
            mainTabControl.DrawItem += mainTabControl_DrawItem;
            mainTabControl.SelectedIndexChanged += mainTabControl_SelectedIndexChanged;
            // 
            // HomePage
            // 
            HomePage.BackColor = System.Drawing.Color.FromArgb(248, 250, 252);
            HomePage.Controls.Add(groupBox1);
            HomePage.Controls.Add(homePageInfoGroupBox);
            HomePage.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            HomePage.ImageIndex = 0;
            HomePage.Location = new System.Drawing.Point(4, 28);
            HomePage.Name = "HomePage";
            HomePage.Padding = new System.Windows.Forms.Padding(3);
            HomePage.Size = new System.Drawing.Size(578, 358);
            HomePage.TabIndex = 0;
            HomePage.Text = "Anasayfa";
            HomePage.ToolTipText = "Anasayfa";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(updateButton);
            groupBox1.Controls.Add(UpdateLicenseButton);
            groupBox1.Controls.Add(updateCertificateButton);
            groupBox1.Controls.Add(refreshSmartCardButton);
            groupBox1.Controls.Add(connectAppButton);
            groupBox1.Controls.Add(connectServerButton);
            groupBox1.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            groupBox1.Location = new System.Drawing.Point(8, 6);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(283, 346);
            groupBox1.TabIndex = 11;
            groupBox1.TabStop = false;
            groupBox1.Text = "Kontrol Merkezi";
            // 
            // updateButton
            // 
            updateButton.BackColor = System.Drawing.Color.FromArgb(59, 130, 246);
            updateButton.Cursor = System.Windows.Forms.Cursors.Hand;
            updateButton.FlatAppearance.BorderSize = 0;
            updateButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(29, 78, 216);
            updateButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(37, 99, 235);
            updateButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            updateButton.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            updateButton.ForeColor = System.Drawing.Color.White;
            updateButton.Location = new System.Drawing.Point(6, 281);
            updateButton.Name = "updateButton";
            updateButton.Size = new System.Drawing.Size(271, 42);
            updateButton.TabIndex = 5;
            updateButton.Text = "🔄  Güncelleme Kontrol";
            updateButton.UseVisualStyleBackColor = false;
            updateButton.Click += updateButton_Click;
            // 
            // UpdateLicenseButton
            // 
            UpdateLicenseButton.BackColor = System.Drawing.Color.FromArgb(51, 65, 85);
            UpdateLicenseButton.Cursor = System.Windows.Forms.Cursors.Hand;
            UpdateLicenseButton.FlatAppearance.BorderSize = 0;
            UpdateLicenseButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(30, 41, 59);
            UpdateLicenseButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(71, 85, 105);
            UpdateLicenseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            UpdateLicenseButton.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            UpdateLicenseButton.ForeColor = System.Drawing.Color.White;
            UpdateLicenseButton.Location = new System.Drawing.Point(6, 230);
            UpdateLicenseButton.Name = "UpdateLicenseButton";
            UpdateLicenseButton.Size = new System.Drawing.Size(271, 42);
            UpdateLicenseButton.TabIndex = 4;
            UpdateLicenseButton.Text = "📜   Lisans Dosyası Güncelle";
            UpdateLicenseButton.UseVisualStyleBackColor = false;
            UpdateLicenseButton.Click += UpdateLicenseButton_Click;
            // 
            // updateCertificateButton
            // 
            updateCertificateButton.BackColor = System.Drawing.Color.FromArgb(51, 65, 85);
            updateCertificateButton.Cursor = System.Windows.Forms.Cursors.Hand;
            updateCertificateButton.FlatAppearance.BorderSize = 0;
            updateCertificateButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(30, 41, 59);
            updateCertificateButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(71, 85, 105);
            updateCertificateButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            updateCertificateButton.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            updateCertificateButton.ForeColor = System.Drawing.Color.White;
            updateCertificateButton.Location = new System.Drawing.Point(6, 179);
            updateCertificateButton.Name = "updateCertificateButton";
            updateCertificateButton.Size = new System.Drawing.Size(271, 42);
            updateCertificateButton.TabIndex = 3;
            updateCertificateButton.Text = "🔐  Sertifika Güncelle";
            updateCertificateButton.UseVisualStyleBackColor = false;
            updateCertificateButton.Click += updateCertificateButton_Click;
            // 
            // refreshSmartCardButton
            // 
            refreshSmartCardButton.BackColor = System.Drawing.Color.FromArgb(51, 65, 85);
            refreshSmartCardButton.Cursor = System.Windows.Forms.Cursors.Hand;
            refreshSmartCardButton.FlatAppearance.BorderSize = 0;
            refreshSmartCardButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(30, 41, 59);
            refreshSmartCardButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(71, 85, 105);
            refreshSmartCardButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            refreshSmartCardButton.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            refreshSmartCardButton.ForeColor = System.Drawing.Color.White;
            refreshSmartCardButton.Location = new System.Drawing.Point(6, 128);
            refreshSmartCardButton.Name = "refreshSmartCardButton";
            refreshSmartCardButton.Size = new System.Drawing.Size(271, 42);
            refreshSmartCardButton.TabIndex = 2;
            refreshSmartCardButton.Text = "💾  Akıllı Kart Yenile";
            refreshSmartCardButton.UseVisualStyleBackColor = false;
            refreshSmartCardButton.Click += refreshSmartCardButton_Click;
            // 
            // connectAppButton
            // 
            connectAppButton.BackColor = System.Drawing.Color.FromArgb(59, 130, 246);
            connectAppButton.Cursor = System.Windows.Forms.Cursors.Hand;
            connectAppButton.FlatAppearance.BorderSize = 0;
            connectAppButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(29, 78, 216);
            connectAppButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(37, 99, 235);
            connectAppButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            connectAppButton.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            connectAppButton.ForeColor = System.Drawing.Color.White;
            connectAppButton.Location = new System.Drawing.Point(6, 77);
            connectAppButton.Name = "connectAppButton";
            connectAppButton.Size = new System.Drawing.Size(271, 42);
            connectAppButton.TabIndex = 1;
            connectAppButton.Text = "🔗  Uygulama Bağlantısı Oluştur";
            connectAppButton.UseVisualStyleBackColor = false;
            connectAppButton.Click += connectAppButton_Click;
            // 
            // connectServerButton
            // 
            connectServerButton.BackColor = System.Drawing.Color.FromArgb(16, 185, 129);
            connectServerButton.Cursor = System.Windows.Forms.Cursors.Hand;
            connectServerButton.FlatAppearance.BorderSize = 0;
            connectServerButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(4, 120, 87);
            connectServerButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(5, 150, 105);
            connectServerButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            connectServerButton.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            connectServerButton.ForeColor = System.Drawing.Color.White;
            connectServerButton.Location = new System.Drawing.Point(6, 26);
            connectServerButton.Name = "connectServerButton";
            connectServerButton.Size = new System.Drawing.Size(271, 42);
            connectServerButton.TabIndex = 0;
            connectServerButton.Text = "🌐  Sunucuya Bağlan";
            connectServerButton.UseVisualStyleBackColor = false;
            connectServerButton.Click += connectServerButton_Click;
            // 
            // homePageInfoGroupBox
            // 
            homePageInfoGroupBox.BackColor = System.Drawing.Color.FromArgb(248, 250, 252);
            homePageInfoGroupBox.Controls.Add(label26);
            homePageInfoGroupBox.Controls.Add(label25);
            homePageInfoGroupBox.Controls.Add(label24);
            homePageInfoGroupBox.Controls.Add(label23);
            homePageInfoGroupBox.Controls.Add(label22);
            homePageInfoGroupBox.Controls.Add(label20);
            homePageInfoGroupBox.Controls.Add(label19);
            homePageInfoGroupBox.Controls.Add(label18);
            homePageInfoGroupBox.Controls.Add(label17);
            homePageInfoGroupBox.Controls.Add(label14);
            homePageInfoGroupBox.Controls.Add(label11);
            homePageInfoGroupBox.Controls.Add(applicationVersionLabel);
            homePageInfoGroupBox.Controls.Add(label15);
            homePageInfoGroupBox.Controls.Add(label16);
            homePageInfoGroupBox.Controls.Add(licenseFileLabel);
            homePageInfoGroupBox.Controls.Add(label12);
            homePageInfoGroupBox.Controls.Add(label13);
            homePageInfoGroupBox.Controls.Add(certificateLabelButton);
            homePageInfoGroupBox.Controls.Add(smartCardLabel);
            homePageInfoGroupBox.Controls.Add(appConnectionLabel);
            homePageInfoGroupBox.Controls.Add(serverConnectionLabel);
            homePageInfoGroupBox.Controls.Add(label8);
            homePageInfoGroupBox.Controls.Add(label7);
            homePageInfoGroupBox.Controls.Add(label6);
            homePageInfoGroupBox.Controls.Add(label5);
            homePageInfoGroupBox.Controls.Add(label4);
            homePageInfoGroupBox.Controls.Add(label3);
            homePageInfoGroupBox.Controls.Add(label2);
            homePageInfoGroupBox.Controls.Add(label1);
            homePageInfoGroupBox.Controls.Add(label21);
            homePageInfoGroupBox.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            homePageInfoGroupBox.Location = new System.Drawing.Point(297, 6);
            homePageInfoGroupBox.Name = "homePageInfoGroupBox";
            homePageInfoGroupBox.Size = new System.Drawing.Size(275, 347);
            homePageInfoGroupBox.TabIndex = 10;
            homePageInfoGroupBox.TabStop = false;
            homePageInfoGroupBox.Text = "Genel Bilgiler";
            // 
            // label26
            // 
            label26.BackColor = System.Drawing.Color.LightGray;
            label26.ForeColor = System.Drawing.Color.LightSteelBlue;
            label26.Location = new System.Drawing.Point(13, 269);
            label26.Name = "label26";
            label26.Size = new System.Drawing.Size(256, 1);
            label26.TabIndex = 21;
            label26.Text = " ";
            // 
            // label25
            // 
            label25.BackColor = System.Drawing.Color.LightGray;
            label25.ForeColor = System.Drawing.Color.LightSteelBlue;
            label25.Location = new System.Drawing.Point(9, 173);
            label25.Name = "label25";
            label25.Size = new System.Drawing.Size(256, 1);
            label25.TabIndex = 26;
            label25.Text = " ";
            // 
            // label24
            // 
            label24.BackColor = System.Drawing.Color.LightGray;
            label24.ForeColor = System.Drawing.Color.LightSteelBlue;
            label24.Location = new System.Drawing.Point(13, 218);
            label24.Name = "label24";
            label24.Size = new System.Drawing.Size(256, 1);
            label24.TabIndex = 25;
            label24.Text = " ";
            // 
            // label23
            // 
            label23.BackColor = System.Drawing.Color.LightGray;
            label23.ForeColor = System.Drawing.Color.LightSteelBlue;
            label23.Location = new System.Drawing.Point(17, 116);
            label23.Name = "label23";
            label23.Size = new System.Drawing.Size(256, 1);
            label23.TabIndex = 24;
            label23.Text = " ";
            // 
            // label22
            // 
            label22.BackColor = System.Drawing.Color.LightGray;
            label22.ForeColor = System.Drawing.Color.LightSteelBlue;
            label22.Location = new System.Drawing.Point(18, 65);
            label22.Name = "label22";
            label22.Size = new System.Drawing.Size(256, 1);
            label22.TabIndex = 23;
            label22.Text = " ";
            // 
            // label20
            // 
            label20.BackColor = System.Drawing.Color.FromArgb(59, 130, 246);
            label20.Location = new System.Drawing.Point(6, 285);
            label20.Name = "label20";
            label20.Size = new System.Drawing.Size(5, 36);
            label20.TabIndex = 20;
            label20.Text = " ";
            // 
            // label19
            // 
            label19.BackColor = System.Drawing.Color.FromArgb(59, 130, 246);
            label19.Location = new System.Drawing.Point(6, 234);
            label19.Name = "label19";
            label19.Size = new System.Drawing.Size(5, 36);
            label19.TabIndex = 20;
            label19.Text = " ";
            // 
            // label18
            // 
            label18.BackColor = System.Drawing.Color.FromArgb(59, 130, 246);
            label18.Location = new System.Drawing.Point(6, 183);
            label18.Name = "label18";
            label18.Size = new System.Drawing.Size(5, 36);
            label18.TabIndex = 22;
            label18.Text = " ";
            // 
            // label17
            // 
            label17.BackColor = System.Drawing.Color.FromArgb(59, 130, 246);
            label17.Location = new System.Drawing.Point(6, 132);
            label17.Name = "label17";
            label17.Size = new System.Drawing.Size(5, 36);
            label17.TabIndex = 21;
            label17.Text = " ";
            // 
            // label14
            // 
            label14.BackColor = System.Drawing.Color.FromArgb(59, 130, 246);
            label14.Location = new System.Drawing.Point(6, 81);
            label14.Name = "label14";
            label14.Size = new System.Drawing.Size(5, 36);
            label14.TabIndex = 20;
            label14.Text = " ";
            // 
            // label11
            // 
            label11.BackColor = System.Drawing.Color.FromArgb(59, 130, 246);
            label11.Location = new System.Drawing.Point(6, 30);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(5, 36);
            label11.TabIndex = 19;
            label11.Text = " ";
            // 
            // applicationVersionLabel
            // 
            applicationVersionLabel.BackColor = System.Drawing.Color.Transparent;
            applicationVersionLabel.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            applicationVersionLabel.Location = new System.Drawing.Point(180, 294);
            applicationVersionLabel.Name = "applicationVersionLabel";
            applicationVersionLabel.Size = new System.Drawing.Size(76, 19);
            applicationVersionLabel.TabIndex = 17;
            applicationVersionLabel.Text = "1.0.1";
            // 
            // label15
            // 
            label15.AutoSize = true;
            label15.BackColor = System.Drawing.Color.Transparent;
            label15.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            label15.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            label15.Location = new System.Drawing.Point(162, 294);
            label15.Name = "label15";
            label15.Size = new System.Drawing.Size(13, 19);
            label15.TabIndex = 16;
            label15.Text = ":";
            // 
            // label16
            // 
            label16.BackColor = System.Drawing.Color.Transparent;
            label16.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            label16.ForeColor = System.Drawing.Color.FromArgb(100, 116, 139);
            label16.Location = new System.Drawing.Point(18, 294);
            label16.Name = "label16";
            label16.Size = new System.Drawing.Size(143, 19);
            label16.TabIndex = 15;
            label16.Text = "Uygulama Versiyonu";
            // 
            // licenseFileLabel
            // 
            licenseFileLabel.BackColor = System.Drawing.Color.Transparent;
            licenseFileLabel.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            licenseFileLabel.Location = new System.Drawing.Point(180, 243);
            licenseFileLabel.Name = "licenseFileLabel";
            licenseFileLabel.Size = new System.Drawing.Size(76, 19);
            licenseFileLabel.TabIndex = 14;
            licenseFileLabel.Text = "2";
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.BackColor = System.Drawing.Color.Transparent;
            label12.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            label12.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            label12.Location = new System.Drawing.Point(162, 243);
            label12.Name = "label12";
            label12.Size = new System.Drawing.Size(13, 19);
            label12.TabIndex = 13;
            label12.Text = ":";
            // 
            // label13
            // 
            label13.BackColor = System.Drawing.Color.Transparent;
            label13.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            label13.ForeColor = System.Drawing.Color.FromArgb(100, 116, 139);
            label13.Location = new System.Drawing.Point(18, 243);
            label13.Name = "label13";
            label13.Size = new System.Drawing.Size(143, 19);
            label13.TabIndex = 12;
            label13.Text = "Lisans Dosyası";
            // 
            // certificateLabelButton
            // 
            certificateLabelButton.BackColor = System.Drawing.Color.Transparent;
            certificateLabelButton.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            certificateLabelButton.Location = new System.Drawing.Point(180, 192);
            certificateLabelButton.Name = "certificateLabelButton";
            certificateLabelButton.Size = new System.Drawing.Size(76, 19);
            certificateLabelButton.TabIndex = 11;
            certificateLabelButton.Text = "2";
            // 
            // smartCardLabel
            // 
            smartCardLabel.BackColor = System.Drawing.Color.Transparent;
            smartCardLabel.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            smartCardLabel.Location = new System.Drawing.Point(176, 141);
            smartCardLabel.Name = "smartCardLabel";
            smartCardLabel.Size = new System.Drawing.Size(80, 19);
            smartCardLabel.TabIndex = 10;
            smartCardLabel.Text = "1 Adet";
            // 
            // appConnectionLabel
            // 
            appConnectionLabel.BackColor = System.Drawing.Color.Transparent;
            appConnectionLabel.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            appConnectionLabel.Location = new System.Drawing.Point(176, 90);
            appConnectionLabel.Name = "appConnectionLabel";
            appConnectionLabel.Size = new System.Drawing.Size(80, 19);
            appConnectionLabel.TabIndex = 9;
            appConnectionLabel.Text = "Var";
            // 
            // serverConnectionLabel
            // 
            serverConnectionLabel.BackColor = System.Drawing.Color.Transparent;
            serverConnectionLabel.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            serverConnectionLabel.Location = new System.Drawing.Point(175, 39);
            serverConnectionLabel.Name = "serverConnectionLabel";
            serverConnectionLabel.Size = new System.Drawing.Size(81, 19);
            serverConnectionLabel.TabIndex = 8;
            serverConnectionLabel.Text = "Var";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.BackColor = System.Drawing.Color.Transparent;
            label8.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            label8.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            label8.Location = new System.Drawing.Point(162, 192);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(13, 19);
            label8.TabIndex = 7;
            label8.Text = ":";
            // 
            // label7
            // 
            label7.BackColor = System.Drawing.Color.Transparent;
            label7.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            label7.ForeColor = System.Drawing.Color.FromArgb(100, 116, 139);
            label7.Location = new System.Drawing.Point(18, 192);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(143, 19);
            label7.TabIndex = 6;
            label7.Text = "Sertifika Versiyonu";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.BackColor = System.Drawing.Color.Transparent;
            label6.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            label6.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            label6.Location = new System.Drawing.Point(157, 141);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(13, 19);
            label6.TabIndex = 5;
            label6.Text = ":";
            // 
            // label5
            // 
            label5.BackColor = System.Drawing.Color.Transparent;
            label5.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            label5.ForeColor = System.Drawing.Color.FromArgb(100, 116, 139);
            label5.Location = new System.Drawing.Point(13, 141);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(143, 19);
            label5.TabIndex = 4;
            label5.Text = "Akıllı Kart";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.BackColor = System.Drawing.Color.Transparent;
            label4.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            label4.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            label4.Location = new System.Drawing.Point(157, 90);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(13, 19);
            label4.TabIndex = 3;
            label4.Text = ":";
            // 
            // label3
            // 
            label3.BackColor = System.Drawing.Color.Transparent;
            label3.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            label3.ForeColor = System.Drawing.Color.FromArgb(100, 116, 139);
            label3.Location = new System.Drawing.Point(13, 90);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(143, 19);
            label3.TabIndex = 2;
            label3.Text = "Uygulama Bağlantı";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.BackColor = System.Drawing.Color.Transparent;
            label2.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            label2.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            label2.Location = new System.Drawing.Point(157, 39);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(13, 19);
            label2.TabIndex = 1;
            label2.Text = ":";
            // 
            // label1
            // 
            label1.BackColor = System.Drawing.Color.Transparent;
            label1.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            label1.ForeColor = System.Drawing.Color.FromArgb(100, 116, 139);
            label1.Location = new System.Drawing.Point(13, 39);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(143, 19);
            label1.TabIndex = 0;
            label1.Text = "Sunucu Bağlantı";
            // 
            // label21
            // 
            label21.BackColor = System.Drawing.Color.LightGray;
            label21.ForeColor = System.Drawing.Color.LightSteelBlue;
            label21.Location = new System.Drawing.Point(13, 320);
            label21.Name = "label21";
            label21.Size = new System.Drawing.Size(256, 1);
            label21.TabIndex = 20;
            label21.Text = " ";
            // 
            // SignPage
            // 
            SignPage.BackColor = System.Drawing.Color.FromArgb(248, 250, 252);
            SignPage.Controls.Add(signedGroupBox);
            SignPage.Controls.Add(signGroupBox);
            SignPage.Controls.Add(downloadGroupBox);
            SignPage.ImageIndex = 1;
            SignPage.Location = new System.Drawing.Point(4, 28);
            SignPage.Name = "SignPage";
            SignPage.Padding = new System.Windows.Forms.Padding(3);
            SignPage.Size = new System.Drawing.Size(578, 358);
            SignPage.TabIndex = 1;
            SignPage.Text = "İmzala";
            SignPage.ToolTipText = "İmzala";
            // 
            // signedGroupBox
            // 
            signedGroupBox.Controls.Add(signedFilesListBox);
            signedGroupBox.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            signedGroupBox.Location = new System.Drawing.Point(6, 113);
            signedGroupBox.Name = "signedGroupBox";
            signedGroupBox.Size = new System.Drawing.Size(255, 240);
            signedGroupBox.TabIndex = 12;
            signedGroupBox.TabStop = false;
            signedGroupBox.Text = "İmzalanan Dokümanlar";
            // 
            // signedFilesListBox
            // 
            signedFilesListBox.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            signedFilesListBox.FormattingEnabled = true;
            signedFilesListBox.HorizontalScrollbar = true;
            signedFilesListBox.Location = new System.Drawing.Point(0, 25);
            signedFilesListBox.Margin = new System.Windows.Forms.Padding(0);
            signedFilesListBox.Name = "signedFilesListBox";
            signedFilesListBox.ScrollAlwaysVisible = true;
            signedFilesListBox.Size = new System.Drawing.Size(255, 199);
            signedFilesListBox.TabIndex = 0;
            signedFilesListBox.MouseDoubleClick += signedFilesListBox_MouseDoubleClick;
            // 
            // signGroupBox
            // 
            signGroupBox.Controls.Add(pinGroup);
            signGroupBox.Controls.Add(pinDisplayLabel);
            signGroupBox.Controls.Add(pinLabel);
            signGroupBox.Controls.Add(terminalLabel);
            signGroupBox.Controls.Add(slotComboBox);
            signGroupBox.Controls.Add(signButton);
            signGroupBox.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            signGroupBox.Location = new System.Drawing.Point(267, 6);
            signGroupBox.Name = "signGroupBox";
            signGroupBox.Size = new System.Drawing.Size(301, 347);
            signGroupBox.TabIndex = 11;
            signGroupBox.TabStop = false;
            signGroupBox.Text = "İmzala";
            // 
            // pinGroup
            // 
            pinGroup.Location = new System.Drawing.Point(29, 135);
            pinGroup.Name = "pinGroup";
            pinGroup.Padding = new System.Windows.Forms.Padding(0);
            pinGroup.Size = new System.Drawing.Size(240, 160);
            pinGroup.TabIndex = 15;
            pinGroup.TabStop = false;
            // 
            // pinDisplayLabel
            // 
            pinDisplayLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            pinDisplayLabel.BackColor = System.Drawing.Color.GhostWhite;
            pinDisplayLabel.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            pinDisplayLabel.Location = new System.Drawing.Point(29, 110);
            pinDisplayLabel.Name = "pinDisplayLabel";
            pinDisplayLabel.Size = new System.Drawing.Size(240, 22);
            pinDisplayLabel.TabIndex = 14;
            pinDisplayLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pinLabel
            // 
            pinLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            pinLabel.ForeColor = System.Drawing.Color.FromArgb(100, 116, 139);
            pinLabel.Location = new System.Drawing.Point(29, 83);
            pinLabel.Name = "pinLabel";
            pinLabel.Size = new System.Drawing.Size(240, 18);
            pinLabel.TabIndex = 13;
            pinLabel.Text = "PIN Giriniz";
            pinLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // terminalLabel
            // 
            terminalLabel.AutoSize = true;
            terminalLabel.ForeColor = System.Drawing.Color.FromArgb(100, 116, 139);
            terminalLabel.Location = new System.Drawing.Point(29, 22);
            terminalLabel.Name = "terminalLabel";
            terminalLabel.Size = new System.Drawing.Size(133, 19);
            terminalLabel.TabIndex = 12;
            terminalLabel.Text = "Smart Card Terminal";
            // 
            // slotComboBox
            // 
            slotComboBox.BackColor = System.Drawing.Color.GhostWhite;
            slotComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            slotComboBox.Location = new System.Drawing.Point(29, 43);
            slotComboBox.Name = "slotComboBox";
            slotComboBox.Size = new System.Drawing.Size(240, 25);
            slotComboBox.TabIndex = 11;
            slotComboBox.SelectedIndexChanged += slotComboBox_SelectedIndexChanged;
            // 
            // signButton
            // 
            signButton.BackColor = System.Drawing.Color.FromArgb(59, 130, 246);
            signButton.Cursor = System.Windows.Forms.Cursors.Hand;
            signButton.FlatAppearance.BorderSize = 0;
            signButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(29, 78, 216);
            signButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(37, 99, 235);
            signButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            signButton.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            signButton.ForeColor = System.Drawing.Color.White;
            signButton.Location = new System.Drawing.Point(29, 301);
            signButton.Name = "signButton";
            signButton.Size = new System.Drawing.Size(240, 40);
            signButton.TabIndex = 10;
            signButton.Text = "✍️  İmzala";
            signButton.UseVisualStyleBackColor = false;
            signButton.Click += signButton_Click;
            // 
            // downloadGroupBox
            // 
            downloadGroupBox.Controls.Add(downloadPicture);
            downloadGroupBox.Controls.Add(digitKeyLabel);
            downloadGroupBox.Controls.Add(digitKeyTextBox);
            downloadGroupBox.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            downloadGroupBox.Location = new System.Drawing.Point(6, 6);
            downloadGroupBox.Name = "downloadGroupBox";
            downloadGroupBox.Size = new System.Drawing.Size(255, 101);
            downloadGroupBox.TabIndex = 10;
            downloadGroupBox.TabStop = false;
            downloadGroupBox.Text = "Dosya İndir";
            // 
            // downloadPicture
            // 
            downloadPicture.Image = global::QuasaNo.ClientApp.Properties.Resources.download;
            downloadPicture.Location = new System.Drawing.Point(207, 52);
            downloadPicture.Name = "downloadPicture";
            downloadPicture.Size = new System.Drawing.Size(42, 33);
            downloadPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            downloadPicture.TabIndex = 10;
            downloadPicture.TabStop = false;
            downloadPicture.Click += downloadButton_Click;
            downloadPicture.MouseLeave += downloadPicture_MouseLeave;
            downloadPicture.MouseHover += downloadPicture_MouseHover;
            // 
            // digitKeyLabel
            // 
            digitKeyLabel.AutoSize = true;
            digitKeyLabel.ForeColor = System.Drawing.Color.FromArgb(100, 116, 139);
            digitKeyLabel.Location = new System.Drawing.Point(6, 31);
            digitKeyLabel.Name = "digitKeyLabel";
            digitKeyLabel.Size = new System.Drawing.Size(87, 19);
            digitKeyLabel.TabIndex = 7;
            digitKeyLabel.Text = "6 Haneli Kod";
            // 
            // digitKeyTextBox
            // 
            digitKeyTextBox.BackColor = System.Drawing.Color.GhostWhite;
            digitKeyTextBox.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            digitKeyTextBox.Location = new System.Drawing.Point(6, 52);
            digitKeyTextBox.Name = "digitKeyTextBox";
            digitKeyTextBox.Size = new System.Drawing.Size(195, 32);
            digitKeyTextBox.TabIndex = 6;
            // 
            // LogPage
            // 
            LogPage.Controls.Add(logGroupBox);
            LogPage.ImageIndex = 2;
            LogPage.Location = new System.Drawing.Point(4, 28);
            LogPage.Name = "LogPage";
            LogPage.Padding = new System.Windows.Forms.Padding(3);
            LogPage.Size = new System.Drawing.Size(578, 358);
            LogPage.TabIndex = 4;
            LogPage.Text = "Loglar";
            LogPage.UseVisualStyleBackColor = true;
            // 
            // logGroupBox
            // 
            logGroupBox.Controls.Add(refreshLogsButton);
            logGroupBox.Controls.Add(openLogsFolder);
            logGroupBox.Controls.Add(logListBox);
            logGroupBox.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            logGroupBox.Location = new System.Drawing.Point(8, 6);
            logGroupBox.Name = "logGroupBox";
            logGroupBox.Size = new System.Drawing.Size(564, 347);
            logGroupBox.TabIndex = 1;
            logGroupBox.TabStop = false;
            logGroupBox.Text = "Loglar";
            // 
            // refreshLogsButton
            // 
            refreshLogsButton.BackColor = System.Drawing.Color.FromArgb(59, 130, 246);
            refreshLogsButton.Cursor = System.Windows.Forms.Cursors.Hand;
            refreshLogsButton.FlatAppearance.BorderSize = 0;
            refreshLogsButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(37, 99, 235);
            refreshLogsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            refreshLogsButton.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            refreshLogsButton.ForeColor = System.Drawing.Color.White;
            refreshLogsButton.Location = new System.Drawing.Point(391, 310);
            refreshLogsButton.Name = "refreshLogsButton";
            refreshLogsButton.Size = new System.Drawing.Size(167, 36);
            refreshLogsButton.TabIndex = 3;
            refreshLogsButton.Text = "🔄  Yenile";
            refreshLogsButton.UseVisualStyleBackColor = false;
            refreshLogsButton.Click += RefreshLogs;
            // 
            // openLogsFolder
            // 
            openLogsFolder.BackColor = System.Drawing.Color.FromArgb(51, 65, 85);
            openLogsFolder.Cursor = System.Windows.Forms.Cursors.Hand;
            openLogsFolder.FlatAppearance.BorderSize = 0;
            openLogsFolder.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(71, 85, 105);
            openLogsFolder.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            openLogsFolder.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            openLogsFolder.ForeColor = System.Drawing.Color.White;
            openLogsFolder.Location = new System.Drawing.Point(6, 305);
            openLogsFolder.Name = "openLogsFolder";
            openLogsFolder.Size = new System.Drawing.Size(167, 36);
            openLogsFolder.TabIndex = 2;
            openLogsFolder.Text = "📂  Log Dosyalarını Gör";
            openLogsFolder.UseVisualStyleBackColor = false;
            openLogsFolder.Click += openLogsFolder_Click;
            // 
            // logListBox
            // 
            logListBox.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            logListBox.FormattingEnabled = true;
            logListBox.Location = new System.Drawing.Point(6, 25);
            logListBox.Name = "logListBox";
            logListBox.Size = new System.Drawing.Size(552, 270);
            logListBox.TabIndex = 1;
            logListBox.DoubleClick += logListBox_DoubleClick;
            // 
            // SettingsPage
            // 
            SettingsPage.BackColor = System.Drawing.Color.FromArgb(248, 250, 252);
            SettingsPage.Controls.Add(settingsGroupBox);
            SettingsPage.ImageIndex = 3;
            SettingsPage.Location = new System.Drawing.Point(4, 28);
            SettingsPage.Name = "SettingsPage";
            SettingsPage.Padding = new System.Windows.Forms.Padding(3);
            SettingsPage.Size = new System.Drawing.Size(578, 358);
            SettingsPage.TabIndex = 2;
            SettingsPage.Text = "Ayarlar";
            SettingsPage.ToolTipText = "Ayarlar";
            // 
            // settingsGroupBox
            // 
            settingsGroupBox.Controls.Add(startOptionCombobox);
            settingsGroupBox.Controls.Add(serverOptionCombobox);
            settingsGroupBox.Controls.Add(label10);
            settingsGroupBox.Controls.Add(label9);
            settingsGroupBox.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            settingsGroupBox.Location = new System.Drawing.Point(8, 6);
            settingsGroupBox.Name = "settingsGroupBox";
            settingsGroupBox.Size = new System.Drawing.Size(564, 346);
            settingsGroupBox.TabIndex = 0;
            settingsGroupBox.TabStop = false;
            settingsGroupBox.Text = "Ayarlar";
            // 
            // startOptionCombobox
            // 
            startOptionCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            startOptionCombobox.FormattingEnabled = true;
            startOptionCombobox.Items.AddRange(new object[] { "Evet", "Hayır" });
            startOptionCombobox.Location = new System.Drawing.Point(192, 66);
            startOptionCombobox.Name = "startOptionCombobox";
            startOptionCombobox.Size = new System.Drawing.Size(207, 25);
            startOptionCombobox.TabIndex = 3;
            startOptionCombobox.SelectedIndexChanged += startOptionCombobox_SelectedIndexChanged;
            // 
            // serverOptionCombobox
            // 
            serverOptionCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            serverOptionCombobox.FormattingEnabled = true;
            serverOptionCombobox.Items.AddRange(new object[] { "Bulut Tabanlı", "Lokal Sunucu" });
            serverOptionCombobox.Location = new System.Drawing.Point(192, 33);
            serverOptionCombobox.Name = "serverOptionCombobox";
            serverOptionCombobox.Size = new System.Drawing.Size(207, 25);
            serverOptionCombobox.TabIndex = 2;
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            label10.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            label10.Location = new System.Drawing.Point(11, 69);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(135, 19);
            label10.TabIndex = 1;
            label10.Text = "Başlangıçta Çalıştır";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            label9.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
            label9.Location = new System.Drawing.Point(11, 36);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(56, 19);
            label9.TabIndex = 0;
            label9.Text = "Sunucu";
            // 
            // AboutPage
            // 
            AboutPage.BackColor = System.Drawing.Color.FromArgb(248, 250, 252);
            AboutPage.Controls.Add(aboutUsGroupBox);
            AboutPage.ImageIndex = 4;
            AboutPage.Location = new System.Drawing.Point(4, 28);
            AboutPage.Name = "AboutPage";
            AboutPage.Padding = new System.Windows.Forms.Padding(3);
            AboutPage.Size = new System.Drawing.Size(578, 358);
            AboutPage.TabIndex = 3;
            AboutPage.Text = "Hakkımızda";
            AboutPage.ToolTipText = "Hakkımızda";
            // 
            // aboutUsGroupBox
            // 
            aboutUsGroupBox.Controls.Add(aboutUsLabel);
            aboutUsGroupBox.Controls.Add(aboutUsVersionLabel);
            aboutUsGroupBox.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            aboutUsGroupBox.Location = new System.Drawing.Point(8, 6);
            aboutUsGroupBox.Name = "aboutUsGroupBox";
            aboutUsGroupBox.Size = new System.Drawing.Size(560, 346);
            aboutUsGroupBox.TabIndex = 2;
            aboutUsGroupBox.TabStop = false;
            aboutUsGroupBox.Text = "Hakkımızda";
            // 
            // aboutUsLabel
            // 
            aboutUsLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            aboutUsLabel.ForeColor = System.Drawing.Color.FromArgb(71, 85, 105);
            aboutUsLabel.Location = new System.Drawing.Point(6, 84);
            aboutUsLabel.Name = "aboutUsLabel";
            aboutUsLabel.Size = new System.Drawing.Size(427, 259);
            aboutUsLabel.TabIndex = 3;
            aboutUsLabel.Text = resources.GetString("aboutUsLabel.Text");
            // 
            // aboutUsVersionLabel
            // 
            aboutUsVersionLabel.AutoSize = true;
            aboutUsVersionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            aboutUsVersionLabel.ForeColor = System.Drawing.Color.FromArgb(59, 130, 246);
            aboutUsVersionLabel.Location = new System.Drawing.Point(6, 42);
            aboutUsVersionLabel.Name = "aboutUsVersionLabel";
            aboutUsVersionLabel.Size = new System.Drawing.Size(169, 21);
            aboutUsVersionLabel.TabIndex = 2;
            aboutUsVersionLabel.Text = "PD Signer Client v1.0";
            // 
            // imageList1
            // 
            imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            imageList1.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            imageList1.TransparentColor = System.Drawing.Color.Transparent;
            imageList1.Images.SetKeyName(0, "home.png");
            imageList1.Images.SetKeyName(1, "cloud-computing.png");
            imageList1.Images.SetKeyName(2, "log-file-format.png");
            imageList1.Images.SetKeyName(3, "settings.png");
            imageList1.Images.SetKeyName(4, "information-button.png");
            // 
            // statusBarPanel
            // 
            statusBarPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            statusBarPanel.BackColor = System.Drawing.Color.FromArgb(30, 41, 59);
            statusBarPanel.Controls.Add(statusLabel);
            statusBarPanel.Location = new System.Drawing.Point(0, 407);
            statusBarPanel.Margin = new System.Windows.Forms.Padding(0);
            statusBarPanel.MaximumSize = new System.Drawing.Size(430, 36);
            statusBarPanel.MinimumSize = new System.Drawing.Size(430, 36);
            statusBarPanel.Name = "statusBarPanel";
            statusBarPanel.Size = new System.Drawing.Size(430, 36);
            statusBarPanel.TabIndex = 1;
            // 
            // statusLabel
            // 
            statusLabel.AutoSize = true;
            statusLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            statusLabel.ForeColor = System.Drawing.Color.FromArgb(203, 213, 225);
            statusLabel.Location = new System.Drawing.Point(3, 9);
            statusLabel.Name = "statusLabel";
            statusLabel.Size = new System.Drawing.Size(72, 15);
            statusLabel.TabIndex = 0;
            statusLabel.Text = "Bağlanıyor...";
            // 
            // connectionStatusPanel
            // 
            connectionStatusPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            connectionStatusPanel.BackColor = System.Drawing.Color.FromArgb(30, 41, 59);
            connectionStatusPanel.Controls.Add(connectionStatusLabel);
            connectionStatusPanel.Controls.Add(connectionStatusIndicator);
            connectionStatusPanel.Location = new System.Drawing.Point(430, 407);
            connectionStatusPanel.Margin = new System.Windows.Forms.Padding(0);
            connectionStatusPanel.MaximumSize = new System.Drawing.Size(160, 36);
            connectionStatusPanel.MinimumSize = new System.Drawing.Size(160, 36);
            connectionStatusPanel.Name = "connectionStatusPanel";
            connectionStatusPanel.Size = new System.Drawing.Size(160, 36);
            connectionStatusPanel.TabIndex = 2;
            // 
            // connectionStatusLabel
            // 
            connectionStatusLabel.AutoSize = true;
            connectionStatusLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            connectionStatusLabel.ForeColor = System.Drawing.Color.FromArgb(203, 213, 225);
            connectionStatusLabel.Location = new System.Drawing.Point(81, 9);
            connectionStatusLabel.Name = "connectionStatusLabel";
            connectionStatusLabel.Size = new System.Drawing.Size(63, 15);
            connectionStatusLabel.TabIndex = 1;
            connectionStatusLabel.Text = "Bağlı Değil";
            // 
            // connectionStatusIndicator
            // 
            connectionStatusIndicator.AutoSize = true;
            connectionStatusIndicator.Font = new System.Drawing.Font("Segoe UI", 27.75F, System.Drawing.FontStyle.Bold);
            connectionStatusIndicator.ForeColor = System.Drawing.Color.FromArgb(239, 68, 68);
            connectionStatusIndicator.Location = new System.Drawing.Point(34, -14);
            connectionStatusIndicator.Margin = new System.Windows.Forms.Padding(0);
            connectionStatusIndicator.Name = "connectionStatusIndicator";
            connectionStatusIndicator.Size = new System.Drawing.Size(44, 50);
            connectionStatusIndicator.TabIndex = 0;
            connectionStatusIndicator.Text = "●";
            // 
            // signProgressBar
            // 
            signProgressBar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            signProgressBar.Location = new System.Drawing.Point(0, 393);
            signProgressBar.Name = "signProgressBar";
            signProgressBar.Size = new System.Drawing.Size(586, 11);
            signProgressBar.TabIndex = 4;
            // 
            // Dashboard
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(241, 245, 249);
            ClientSize = new System.Drawing.Size(584, 441);
            Controls.Add(signProgressBar);
            Controls.Add(connectionStatusPanel);
            Controls.Add(statusBarPanel);
            Controls.Add(mainTabControl);
            ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MaximumSize = new System.Drawing.Size(600, 480);
            MinimumSize = new System.Drawing.Size(600, 480);
            Name = "Dashboard";
            Text = "PD Signer Client";
            FormClosing += Dashboard_FormClosing;
            FormClosed += Dashboard_FormClosed;
            Load += Dashboard_Load;
            mainTabControl.ResumeLayout(false);
            HomePage.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            homePageInfoGroupBox.ResumeLayout(false);
            homePageInfoGroupBox.PerformLayout();
            SignPage.ResumeLayout(false);
            signedGroupBox.ResumeLayout(false);
            signGroupBox.ResumeLayout(false);
            signGroupBox.PerformLayout();
            downloadGroupBox.ResumeLayout(false);
            downloadGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)downloadPicture).EndInit();
            LogPage.ResumeLayout(false);
            logGroupBox.ResumeLayout(false);
            SettingsPage.ResumeLayout(false);
            settingsGroupBox.ResumeLayout(false);
            settingsGroupBox.PerformLayout();
            AboutPage.ResumeLayout(false);
            aboutUsGroupBox.ResumeLayout(false);
            aboutUsGroupBox.PerformLayout();
            statusBarPanel.ResumeLayout(false);
            statusBarPanel.PerformLayout();
            connectionStatusPanel.ResumeLayout(false);
            connectionStatusPanel.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel pinButtonsPanel;
        private System.Windows.Forms.Button UpdateLicenseButton;
        private System.Windows.Forms.Button updateCertificateButton;
        private System.Windows.Forms.Button refreshSmartCardButton;
        private System.Windows.Forms.Button connectAppButton;
        private System.Windows.Forms.Button updateButton;
        private System.Windows.Forms.Label applicationVersionLabel;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label licenseFileLabel;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.ComboBox startOptionCombobox;
        private System.Windows.Forms.ComboBox serverOptionCombobox;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label22;
    }
}
