// Stand-in for Internet Explorer, which hosted the control: a Form that holds a ClientInIE and runs.
using System;
using System.Windows.Forms;

public class ClientHost
{
	[STAThread]
	public static void Main()
	{
		Form form = new Form();
		form.Text = "CSAH client";
		form.ClientSize = new System.Drawing.Size(400, 300);
		form.Controls.Add(new WorkerThread.ClientInIE());
		Application.Run(form);
	}
}
