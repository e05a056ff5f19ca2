/*
 * Declares MainWindow's private struct that groups a profile, its start mode and an
 * auto-position-control flag, plus a parameterless delegate.
 */
using System.Windows;

namespace MCU_VI;

/// <summary>
/// Interaktionslogik für MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
	private struct ProfileToStart
	{
		public MCU_VI.Logic.Control.BasicProfile TheProfileToStart;

		public MCU_VI.Logic.Control.ProfileMode Mode;

		public bool AutoPositionControl;
	}

	private delegate void VoidDelegate();
}
