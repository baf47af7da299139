/*
 * Shows a small dialog that runs four database setup steps on the UI thread on the first timer
 * tick, one second after loading: the database, the tables, Label_Search and the barcode
 * functions. Each step updates the status label, calls the matching InitApplication method and
 * adds 25 to the progress bar on success. The chain stops at the first failure. The result is
 * shown in a message box, and blnClose makes the next tick close the form instead of running the
 * steps again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FALCO.Shared;

using LabelPrinter.Classes;

namespace LabelPrinter
{
    public class frmInitializeApplication : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar prbProgress;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Timer tmrLauncher;

        #region Dispose & constructors region

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Set once the steps have run; from then on a tick only closes the form.
        /// </summary>
        private bool blnClose = false;
        public frmInitializeApplication()
        {
            InitializeComponent();
        }

        #endregion

        #region Components
        /// <summary>
        /// The timer is created with components, so Dispose releases it along with the form; its
        /// 1000 ms interval sets both the delay before the steps and the delay before closing.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.prbProgress = new System.Windows.Forms.ProgressBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.tmrLauncher = new System.Windows.Forms.Timer(components);
			this.SuspendLayout();
			// 
			// prbProgress
			// 
			this.prbProgress.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.prbProgress.Location = new System.Drawing.Point(0, 22);
			this.prbProgress.MarqueeAnimationSpeed = 30;
			this.prbProgress.Name = "prbProgress";
			this.prbProgress.Size = new System.Drawing.Size(523, 22);
			this.prbProgress.Step = 1;
			this.prbProgress.TabIndex = 26;
			// 
			// lblStatus
			// 
			this.lblStatus.AutoSize = true;
			this.lblStatus.Location = new System.Drawing.Point(12, 5);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(40, 13);
			this.lblStatus.TabIndex = 27;
			this.lblStatus.Text = "Status:";
			// 
			// tmrLauncher
			// 
			this.tmrLauncher.Interval = 1000;
			this.tmrLauncher.Tick += new System.EventHandler(this.tmrLauncher_Tick);
			// 
			// frmInitializeApplication
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(523, 44);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.prbProgress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmInitializeApplication";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Initializing Application";
			this.Load += new System.EventHandler(this.frmInitializeApplication_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion
        #region Local Methods
        /// <summary>
        /// Each Init method follows the same pattern: show a status, Refresh so it paints before
        /// the blocking call, run the step, and add 25 on success. Four successes reach 100, the
        /// ProgressBar default maximum. The sleeps block the form while they last.
        /// </summary>
        private bool InitDatabase()
        {
            
            bool blnFail = true;
            int intPart = 0;

            lblStatus.Text = "Status: Creating Application Database";
            this.Refresh();
            System.Threading.Thread.Sleep(100);

            if (InitApplication.CreateDatabase())
            {
                intPart = 25;
                // Setting Value above Maximum throws, so these additions rely on the reset to 0 in
                // tmrLauncher_Tick.
                prbProgress.Value += intPart;
                this.Refresh();
                System.Threading.Thread.Sleep(1000);
                lblStatus.Text = "Status: Application Database created successfully";
                blnFail = true;
            }
            else
            {
                blnFail = false;
                lblStatus.Text = "Status: Application Database creation failed";
            }

            this.Refresh();
            System.Threading.Thread.Sleep(1000);

            return blnFail;
        }

        /// <summary>
        /// Runs only after the database step succeeds; a failure here leaves the bar at 25.
        /// </summary>
        private bool InitTables()
        {

            bool blnFail = true;
            int intPart = 0;

            
            lblStatus.Text = "Status: Creating Application Database Tables";
            this.Refresh();
            System.Threading.Thread.Sleep(100);

            if (InitApplication.CreateTables())
            {
                intPart = 25;
                prbProgress.Value += intPart;
                this.Refresh();
                System.Threading.Thread.Sleep(1000);
                lblStatus.Text = "Status: Application Database Tables created successfully";
                blnFail = true;
            }
            else
            {
                blnFail = false;
                lblStatus.Text = "Status: Application Database Tables creation failed";
            }

            this.Refresh();
            System.Threading.Thread.Sleep(1000);

            return blnFail;
        }

        /// <summary>
        /// Runs third; a failure leaves the bar at 50.
        /// </summary>
        private bool InitStoredProcedures()
        {

            bool blnFail = true;
            int intPart = 0;
            
            lblStatus.Text = "Status: Creating Application Database Stored Procedures";
            this.Refresh();
            System.Threading.Thread.Sleep(100);

            if (InitApplication.CreateStoredProcedures())
            {
                intPart = 25;
                prbProgress.Value += intPart;
                this.Refresh();
                System.Threading.Thread.Sleep(1000);
                lblStatus.Text = "Status: Application Database Stored Procedures created successfully";
                blnFail = true;
            }
            else
            {
                blnFail = false;
                lblStatus.Text = "Status: Application Database Stored Procedures creation failed";
            }

            this.Refresh();
            System.Threading.Thread.Sleep(1000);

            return blnFail;
        }

        /// <summary>
        /// Runs last; success brings the bar to 100, and failure leaves it at 75.
        /// </summary>
        private bool InitUserFunctions()
        {
            bool blnFail = true;
            int intPart = 0;

            lblStatus.Text = "Status: Creating Application Database User Functions";
            this.Refresh();
            System.Threading.Thread.Sleep(100);
            if (InitApplication.CreateUserFunctions())
            {
                intPart = 25;
                prbProgress.Value += intPart;
                this.Refresh();
                System.Threading.Thread.Sleep(1000);
                lblStatus.Text = "Status: Application Database User Functions created successfully";
                blnFail = true;
            }
            else
            {
                blnFail = false;
                lblStatus.Text = "Status: Application Database User Functions creation failed";
            }

            this.Refresh();
            System.Threading.Thread.Sleep(1000);

            return blnFail;
        }
        #endregion


        #region Actions
        private void frmInitializeApplication_Load(object sender, System.EventArgs e)
        {
            // Deferring to the timer lets the form paint before the blocking work in the first
            // tick.
            tmrLauncher.Start();
        }

        private void tmrLauncher_Tick(object sender, System.EventArgs e) {
            string Message = "";
            bool blnFail = true;
            if (!blnClose)
            {

                lblStatus.Text = "Status: ";
                // Resets the bar so the four steps add up to exactly 100.
                prbProgress.Value = 0;

                // Each step runs only if the previous one returned true; Message records the first
                // step that failed, or success.
                blnFail = InitDatabase();
                if (blnFail)
                {
                    blnFail = InitTables();
                    if (blnFail)
                    {
                        blnFail = InitStoredProcedures();
                        if (blnFail)
                        {
                            blnFail = InitUserFunctions();
                            if (blnFail)
                            {
                                Message = "Application Database created and configured successfully. You will be able to use the application properly";
                            }
                            else
                            {
                                Message = "Cannot create Application Database User Functions. The application will not function properly. Contact IT department";
                            }
                        }
                        else
                        {
                            Message = "Cannot create Application Database Stored Procedures. The application will not function properly. Contact IT department";
                        }
                    }
                    else
                    {
                        Message = "Cannot create Application Database Tables. The application will not function properly. Contact IT department";
                    }
                }
                else
                {
                    Message = "Cannot create Database. The application will not function properly. Contact IT department";
                }

                // Set before the message box, so the tick that follows it takes the Close branch.
                blnClose = true;
                UserMsgBox.ShowMsgInfo(Message);
            }
            else
            this.Close();
        }
        #endregion
    }

}
