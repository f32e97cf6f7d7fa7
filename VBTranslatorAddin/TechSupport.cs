/*
 * Static helpers that hand a web address or a mailto link to the shell through Process.Start. If
 * the shell can't open it, they show a message box with the plain address instead. The private
 * constructor prevents instances.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace VBTranslatorAddin
{
	/// <summary>
	/// Opens the ways of reaching the vendor: the purchase page and the support mail.
	/// </summary>
	internal class TechSupport
	{
		private TechSupport()
		{
		}

		/// <summary>
		/// Opens the purchase page in the browser.
		/// </summary>
		internal static void DisplayBuyNow()
		{
			Open(Connect.BuyNowLocation, Connect.BuyNowLocation);
		}

		/// <summary>
		/// Opens a new mail to technical support.
		/// </summary>
		internal static void DisplaySupportEmail()
		{
			// The mailto prefix makes the shell open the default mail client, while the fallback
			// message shows the bare address.
			Open("mailto:" + Connect.SupportEmailAddress, Connect.SupportEmailAddress);
		}

		/// <summary>
		/// Asks the system to open target; when it can't, tells the user where to go instead.
		/// </summary>
		private static void Open(string target, string address)
		{
			try
			{
				// Any exception here, for example when no handler is registered for the target,
				// leads to the message box instead.
				Process.Start(target);
			}
			catch (Exception)
			{
				MessageBox.Show("Please go to " + address + ".", Connect.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
	}
}
