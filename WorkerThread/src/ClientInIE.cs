/*
 * Hosts a panel of buttons and a progress bar that run units of work fetched from a server through
 * ServerInteractionClass. The plain button runs one unit on the UI thread. The adaptive button
 * starts a worker thread that loops through ServerInteractionClass.Run. The stop path and the
 * worker coordinate through two ManualResetEvents, reset before each start. The static progress
 * bar is shared with ServerInteractionClass, and every change to it from the worker goes through
 * callOnUIThread.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Security.Principal;
namespace WorkerThread

{
	public class ClientInIE : System.Windows.Forms.UserControl
	{
		private System.Threading.Thread m_WorkerThread;
		
		/// <summary>
		/// Set by StopThread; the worker's loop polls it only after it finishes a unit, and
		/// adaptiveButtonClick resets it before each new thread.
		/// </summary>
		private System.Threading.ManualResetEvent m_EventStopThread;
		
		/// <summary>
		/// Set by the worker when it leaves its loop in response to the stop event; StopThread
		/// waits on it.
		/// </summary>
		private System.Threading.ManualResetEvent m_EventThreadStopped;

		/// <summary>
		/// Public so ServerInteractionClass.Run can marshal ThreadFinished onto the UI thread with
		/// form.Invoke.
		/// </summary>
		public DelegateThreadFinished m_DelegateThreadFinished;
		
		private System.Windows.Forms.Panel panel;
		
		/// <summary>
		/// Static so ServerInteractionClass can reach it without a reference; each new instance's
		/// InitializeComponent replaces it for all instances.
		/// </summary>
		public static System.Windows.Forms.ProgressBar progressBar;
		
		private System.Windows.Forms.Label message;
		
		private System.Windows.Forms.Button button;
		private System.Windows.Forms.Button adaptiveButton;
		private System.Windows.Forms.Button stopButton;
		private System.Windows.Forms.Button stopNowButton;
		private System.Windows.Forms.ToolTip toolTip;
		
		private System.ComponentModel.Container components = null;

		
		public ClientInIE()
			{
				InitializeComponent();
				// make delegate objects
				this.m_DelegateThreadFinished = new DelegateThreadFinished(this.ThreadFinished);
				// make Manual Reset Event objects for thread synchronization
				// Initial condition is false: non-signaled
				this.m_EventStopThread = new ManualResetEvent(false);
				this.m_EventThreadStopped = new ManualResetEvent(false);
			}
		
		//Dispose Method
		protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (components != null)
					{
						components.Dispose();
					}
				}
				base.Dispose(disposing);
				showMessage("Hey, am disposing");
			}
		
		//Function to update button size
		private void setSize(System.Windows.Forms.Button button, int length, int width)
			{
				button.Size=new System.Drawing.Size(length, width);
			}
		
		//Function to update button text
		private void setText(System.Windows.Forms.Button button, string text)
			{
				button.Text=text;
			}
		
		//Function to update button style
		private void setStyle (System.Windows.Forms.Button button, FlatStyle style)
			{
				button.FlatStyle=style;
			}
		
		//Function to update button's event handler
		private void setHandler(System.Windows.Forms.Button button, EventHandler handler)
			{
				button.Click+=handler;
			}
			
		//Function to update button location
		private void setLocation(System.Windows.Forms.Button button, int xcoord, int ycoord)
			{
				button.Location=new System.Drawing.Point(xcoord, ycoord);
			}
		
		//function to set the color for button
		private void setColor(System.Windows.Forms.Button button, System.Drawing.Color foreColor,
			System.Drawing.Color backColor)
			{
				button.ForeColor = foreColor;
				button.BackColor = backColor;
			}

		//Method to initialize the components
		public void InitializeComponent()
			{
				this.panel = new System.Windows.Forms.Panel();
				this.panel.Name = "CSAH panel";
				this.panel.Size = new System.Drawing.Size(400, 300);
				this.panel.TabIndex = 1;
				this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
				// Create a Progress-Bar
				ClientInIE.progressBar  = new System.Windows.Forms.ProgressBar();
				ClientInIE.progressBar.Location = new System.Drawing.Point(100, 125);
				ClientInIE.progressBar.Width = 200;
				ClientInIE.progressBar.Name = "progressBar";
				ClientInIE.progressBar.TabIndex = 0;
				ClientInIE.progressBar.Visible = false;
				// Work Steps for progress-bar
				ClientInIE.progressBar.Value = 1;
				ClientInIE.progressBar.Step = 1;
				ClientInIE.progressBar.Minimum = 0;
				ClientInIE.progressBar.Maximum = 200;
				
				// make tool tip object
				this.toolTip=new ToolTip();
				
				// set button for plain button
				this.button=new Button();
				setLocation (this.button, 80, 50);
				setSize (this.button,100 , 50);
				setText (this.button,"Do work");
				setStyle(this.button, FlatStyle.Flat);
				setHandler (this.button, new System.EventHandler (this.buttonClick));
				setColor (this.button, Color.White, Color.CornflowerBlue);
				toolTip.SetToolTip(this.button,"Download a unit of work from the server");	
				
				// set button for adaptive button
				this.adaptiveButton = new Button();
				setLocation (this.adaptiveButton, 210, 50);
				setSize (this.adaptiveButton, 100, 50);
				setText (this.adaptiveButton, "(Adaptive)Do work");
				setStyle (this.adaptiveButton, FlatStyle.Flat);
				setHandler (this.adaptiveButton, new System.EventHandler (this.adaptiveButtonClick));
				setColor (this.adaptiveButton, Color.Blue, Color.White);
				toolTip.SetToolTip(this.adaptiveButton,"Download a unit of work from the server, based on my CPU load");
					
				// set button for stop button
				this.stopButton = new Button();
				setLocation (this.stopButton, 80, 200);
				setSize (this.stopButton,100, 50);
				setText (this.stopButton,"Stop process");
				setStyle (this.stopButton, FlatStyle.Flat);
				setHandler (this.stopButton, new System.EventHandler (this.stopButtonClick));
				setColor (this.stopButton, Color.Green, Color.LightYellow);
				toolTip.SetToolTip(this.stopButton,"Stop computing after completing current unit of work");
				
				// set button for stopnow button
				this.stopNowButton = new Button();
				setLocation (this.stopNowButton, 210, 200);
				setSize (this.stopNowButton,100, 50);
				setText (this.stopNowButton,"Stop process Now");
				setStyle (this.stopNowButton, FlatStyle.Flat);
				setHandler (this.stopNowButton, new System.EventHandler (this.stopNowButtonClick));
				setColor (this.stopNowButton, Color.Black, Color.PaleGreen);
				toolTip.SetToolTip(this.stopNowButton,"Stop computing Immediately (without saving)");
				
				// Set Message
				this.message = new Label ();
				this.message.Location = new System.Drawing.Point(0,50);
				this.message.Size = new System.Drawing.Size (150,50);

				// Add Buttons
				this.panel.Controls.AddRange(new System.Windows.Forms.Control[] { this.button, this.adaptiveButton, this.message, this.stopButton, this.stopNowButton, ClientInIE.progressBar});
				
				// ClientAdmin Control
				this.Size = new System.Drawing.Size(400,300);
				this.BackColor = System.Drawing.Color.Lavender;
				this.Controls.Add(this.panel);
		}
		
		// Perform a Plain-Loop
		protected void buttonClick(System.Object sender, System.EventArgs e)
			{
				this.Refresh();
				// Fetches, computes and returns one unit synchronously, so the control does not
				// repaint until this returns.
				ServerInteractionClass svInt = new ServerInteractionClass();
				MessageBox.Show(svInt.DoWorkForServer());
			}
		
		// Perform a Loop with GUI Interaction and newThread()
		protected void adaptiveButtonClick(object sender, System.EventArgs e)
			{
				this.Refresh();
				ClientInIE.progressBar.Visible = true;
				// Both events are reset before the thread starts, so a stop signal left over from
				// a previous run cannot end the new one after its first unit.
				this.m_EventStopThread.Reset();
				this.m_EventThreadStopped.Reset();

				this.m_WorkerThread = new Thread(new ThreadStart(this.WorkerThreadFunction));
				this.m_WorkerThread.Name = "Worker Thread Sample";
				this.m_WorkerThread.Start();
			}
	
		protected void stopButtonClick(object sender,EventArgs e)
		{
				StopThread();
		}

		protected void stopNowButtonClick(object sender,EventArgs e)
		{
			try
			{
				// Abort raises ThreadAbortException inside the worker; if no worker was ever
				// started the call itself throws and the catch shows the stopped message.
				this.m_WorkerThread.Abort();
			}
			catch(Exception exp)
			{
				showMessage("Stopped doing work.");
				Console.WriteLine(exp.ToString());
    		}
		}
		
		private void WorkerThreadFunction()
			{
				// Controls must be touched on the thread that created them, so the enable runs
				// through callOnUIThread.
				callOnUIThread(this.stopButton, delegate { this.stopButton.Enabled=true; });
				// The worker object shares both events and this control, which it uses for
				// messages and the finished callback.
				ServerInteractionClass serverInteractionClassObj = new ServerInteractionClass(m_EventStopThread, m_EventThreadStopped, this);
				serverInteractionClassObj.Run();
				callOnUIThread(ClientInIE.progressBar, delegate { ClientInIE.progressBar.Visible=false; });
			}
		
		public void StopThread()
			{
				if ( this.m_WorkerThread != null )
				{
					if (this.m_WorkerThread.IsAlive)
					{
							this.m_EventStopThread.Set();
						// Polls in 100 ms slices and pumps messages between them; the worker's
						// blocking Invoke calls need the UI thread to run, so waiting without
						// DoEvents could leave both threads stuck.
						while(this.m_WorkerThread.IsAlive)
						{
							ManualResetEvent[] wait_on = {m_EventThreadStopped};
							// With a single handle this behaves like WaitOne; true means the
							// worker signalled it has stopped.
							if (WaitHandle.WaitAll(wait_on, 100, true))
							{
									break;
							}
							Application.DoEvents();
						}
						MessageBox.Show("Stopped doing work.");

					}
				}
				// Runs whether or not a worker existed, so the bar is hidden after every stop
				// request.
				ClientInIE.progressBar.Visible=false;
			}		
		
		//enable the control
		private void ThreadFinished()
			{
				// Reached through form.Invoke at the end of Run, so it executes on the UI thread.
				this.adaptiveButton.Enabled = true;
				this.stopButton.Enabled = false;
			}
		
		//main function
		public static void Main()
		{
			ClientInIE obj = new ClientInIE();
			
			Thread workerThread = new Thread(new ThreadStart(obj.WorkerThreadFunction));
			workerThread.Name = "Worker Thread Sample";
			workerThread.Start();
		}
		
		//Uppdate the progress bar
		public void callProgressBarMethod()
			{
				ClientInIE.progressBar.PerformStep();
			}
		
		//Update a control on the thread that made it, from any thread
		public static void callOnUIThread(Control control, MethodInvoker update)
			{
				// InvokeRequired is true off the creating thread; Invoke then blocks until the
				// update has run there.
				if (control.InvokeRequired)
					control.Invoke(update);
				else
					update();
			}
		
		//Function to pop messages
		public void showMessage(String msg)
			{
				MessageBox.Show(msg);
			}		

		public delegate void DelegateThreadFinished();
	}
}
