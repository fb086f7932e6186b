namespace PelsaVik.WindowsPresentation
{
    /// <summary>
    /// An application theme, known by its name. Its resources are Themes/{Name}.xaml in this
    /// assembly. Themes with the same name are equal, so a theme read back from storage matches
    /// <see cref="ThemingManager.Light"/> or <see cref="ThemingManager.Dark"/>.
    /// </summary>
    public class Theme
    {
        public string Name { get; set; }

        public override bool Equals(object obj) => obj is Theme other && other.Name == Name;

        public override int GetHashCode() => Name?.GetHashCode() ?? 0;

        public static bool operator ==(Theme left, Theme right) => Equals(left, right);

        public static bool operator !=(Theme left, Theme right) => !Equals(left, right);

        public override string ToString() => Name;
    }
}
