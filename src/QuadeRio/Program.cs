using System;
using System.Windows.Forms;

namespace QuadeRio
{
	public static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(CreateMainForm());
		}

		/// <summary>
		/// The program runs as the trial of the standard edition: there is no registration.
		/// </summary>
		public static frmMainControl CreateMainForm()
		{
			frmMainControl form = new frmMainControl();
			form.blDemo = true;
			form.strApplicationTitle = typeof(Program).Assembly.GetName().Name;
			form.strMessageBoxCaption = form.strApplicationTitle;
			form.Text = form.strApplicationTitle;
			return form;
		}
	}
}
