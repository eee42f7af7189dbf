// Stand-in for Android.Content.Res (Mono.Android): Resources (display metrics, configuration, the
// app's generated resource ids), Configuration and AssetManager (the app's Assets folder beside
// its assembly, as packed into an APK).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class Resources : Java.Lang.Object
    {
        /// <summary>A 1080x1920 phone at density 3 (480 dpi).</summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics
        {
            WidthPixels = 1080,
            HeightPixels = 1920,
            Density = 3f,
            Xdpi = 480f,
            Ydpi = 480f,
        };

        public Configuration Configuration { get; } = new Configuration();

        /// <summary>The id of a named resource from the app's Resource class (e.g. Resource.Drawable.x), or 0.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored and a qualified name such as package:type/name is not parsed,
            // unlike Android, which accepts one; a missing name or type gives 0, as Android does
            // for an unknown resource.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(defType))
                return 0;
            var kind = FindResourceClass()?.GetNestedType(char.ToUpperInvariant(defType[0]) + defType.Substring(1));
            var field = kind?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field?.GetValue(null) is int id ? id : 0;
        }

        public Drawable GetDrawable(int id)
        {
            var name = FindResourceClass()?.GetNestedType("Drawable")?
                .GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.GetValue(null) is int value && value == id)?.Name;
            if (name == null)
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return new ResourceDrawable(id, name);
        }

        private static Type FindResourceClass()
        {
            var assemblies = Android.App.DeviceState.AppAssembly != null
                ? new[] { Android.App.DeviceState.AppAssembly }
                : AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                var found = types.FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedType("Drawable") != null);
                if (found != null)
                    return found;
            }
            return null;
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        /// <summary>The Assets folder copied beside the app's assembly.</summary>
        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Assets");

        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Folder, fileName));
    }
}
