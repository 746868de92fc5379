namespace TorraRex.Utilidades
{
    // Los iconos de Font Awesome (fuente FAS) que las vistas toman con {Static fontAwesome:FontAwesomeIcons.X}
    public static class FontAwesomeIcons
    {
        /// <summary>
        /// Resolves to a glyph only where the font family is FAS.
        /// </summary>
        public const string Minus = "\uf068";
        public const string Plus = "\uf067";
    }
}
