/*
 * Shared UI constants: fixed dark and light theme colours given as RGB values, string tags naming
 * the home, registry and about views, and the label for the computer root.
 */
namespace RegeditSharp.Shared
{
    using Resources;
	using System.Drawing;

	internal class Constants
	{
		public static readonly Color WindowDark = Color.FromArgb(32, 32, 32);
		public static readonly Color WindowDarkTextBox = Color.FromArgb(25, 25, 25);
		public static readonly Color TabControlDark = Color.FromArgb(36, 36, 36);
		public static readonly Color TabControlHighlightedDark = Color.FromArgb(30, 30, 30);
		public static readonly Color TabControlHighlightedLight = Color.FromArgb(250, 250, 250);
		public static readonly Color TabControlSelectedDark = Color.FromArgb(25, 25, 25);
		public static readonly Color ButtonDark = Color.FromArgb(56, 56, 56);
		public static readonly Color ActiveBorderDark = Color.FromArgb(83, 83, 83);
		public static readonly Color ActiveBorderDarkHeader = Color.FromArgb(99, 99, 99);
		public static readonly Color ActiveBorderLight = Color.FromArgb(217, 217, 217);

		public const string TagHome = "home";
		public const string TagRegistry = "registry";
        public const string TagAbout = "about";
        /// <summary>
        /// Nothing is stored here: each access returns whatever Strings.Computer yields at that
        /// moment.
        /// </summary>
        static public string Computer { get => Strings.Computer; }
    }
}
