using System;
using System.Windows.Forms;

namespace QuadeRio
{
	/// <summary>
	/// A message box over all other windows, shown on the thread of the program's window.
	/// </summary>
	public static class TopMostMessageBox
	{
		public static DialogResult Show(string text, string caption)
		{
			Form window = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
			if (window != null && window.InvokeRequired)
			{
				return (DialogResult)window.Invoke(new Func<DialogResult>(() => Show(text, caption)));
			}
			using (Form owner = new Form())
			{
				owner.TopMost = true;
				return MessageBox.Show(owner, text, caption);
			}
		}
	}
}
