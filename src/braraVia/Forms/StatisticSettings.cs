using System;
using System.Drawing;
using System.Windows.Forms;

using braraVia.Analyse;
using Version = braraVia.Properties.Version;

namespace braraVia.Forms
{
	/// <summary>
	/// Die Einstellungen der Statistik, die vor der ersten Auswertung einer Zeichnung abgefragt werden.
	/// </summary>
	public class StatisticSettings : StdModal
	{
		private CheckBox chkSonder;
		private CheckBox chkIslands;
		private CheckBox chkErrors;
		private CheckBox chkAutomatic;

		/// <summary>
		/// Fragt die Einstellungen ab und übernimmt sie.
		/// </summary>
		/// <returns>true, wenn die Statistik erstellt werden soll; false bei Abbruch</returns>
		public static new bool Show()
		{
			// Settings are read from the checkboxes inside the using block, before the dialog is
			// disposed.
			using (StatisticSettings oDialog = new StatisticSettings())
			{
				// Cancel, Esc or closing the window returns false and leaves the statistic
				// settings unchanged.
				if (oDialog.ShowDialog() != DialogResult.OK)
					return false;

				// The settings are applied only after OK.
				StatisticPalette.UpdateReadableData(oDialog.chkSonder.Checked, oDialog.chkIslands.Checked, oDialog.chkErrors.Checked);
				StatisticPalette.Automatic = oDialog.chkAutomatic.Checked;
				return true;
			}
		}

		/// <summary>
		/// Erzeugt den Dialog mit den aktuellen Einstellungen.
		/// </summary>
		public StatisticSettings()
		{
			Text = Version.Name + "-Statistik: Einstellungen";
			Help = "c_SC_STATISTIK";
			ClientSize = new Size(330, 165);

			Label lblInfo = new Label { Text = "Was soll die Statistik für diese Zeichnung auswerten?", Location = new Point(10, 10), AutoSize = true };
			// Each checkbox starts from the current setting, so confirming without changes keeps
			// the existing configuration.
			chkSonder = new CheckBox { Text = "den Sondertypus der Objekte", Location = new Point(14, 34), AutoSize = true, Checked = Statistic.ReadSonder };
			chkIslands = new CheckBox { Text = "die Inseln der Flächen", Location = new Point(14, 56), AutoSize = true, Checked = Islands.ReadIslands };
			chkErrors = new CheckBox { Text = "die Geometrie der Polygone (Fehler)", Location = new Point(14, 78), AutoSize = true, Checked = Statistic.ReadErrors };
			chkAutomatic = new CheckBox { Text = "beim Wechsel der Zeichnung automatisch auswerten", Location = new Point(14, 104), AutoSize = true, Checked = StatisticPalette.Automatic };

			// The base constructor has already added the buttons, so only their positions are set
			// here.
			pbAccept.Location = new Point(10, 133);
			pbCancel.Location = new Point(120, 133);
			pbHelp.Location = new Point(230, 133);
			Controls.AddRange(new Control[] { lblInfo, chkSonder, chkIslands, chkErrors, chkAutomatic });
		}

		/// <summary>Sondertypus auswerten</summary>
		public bool ReadSonder { get { return chkSonder.Checked; } set { chkSonder.Checked = value; } }
		/// <summary>Inseln berechnen</summary>
		public bool ReadIslands { get { return chkIslands.Checked; } set { chkIslands.Checked = value; } }
		/// <summary>Polygone prüfen</summary>
		public bool ReadErrors { get { return chkErrors.Checked; } set { chkErrors.Checked = value; } }
		/// <summary>Beim Wechsel der Zeichnung automatisch auswerten</summary>
		public bool Automatic { get { return chkAutomatic.Checked; } set { chkAutomatic.Checked = value; } }
	}
}
