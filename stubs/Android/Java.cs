// Stands in for Android's Java bridge (Mono.Android: Java.Lang, Java.IO, Java.Util, Java.Interop): the members that
// 001_ElroniaDroid calls. There is no Java VM here: Java objects are plain .NET objects.
using System;

namespace Java.Lang
{
    /// <summary>The root of the Java objects; values the code stores as tags or arguments are wrapped.</summary>
    public class Object : IDisposable
    {
        internal readonly object Value;

        public Object() { }

        internal Object(object value) { Value = value; }

        public static implicit operator Object(int value) => new Integer(value);

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { IsDisposed = true; }

        public override bool Equals(object obj) =>
            Value == null ? ReferenceEquals(this, obj) : obj is Object o && Equals(Value, o.Value);

        public override int GetHashCode() => Value?.GetHashCode() ?? base.GetHashCode();

        public override string ToString() => Value?.ToString() ?? base.ToString();
    }

    public sealed class Integer : Object
    {
        public Integer(int value) : base(value) { }

        public int IntValue() => (int)Value;

        public static int ParseInt(string s)
        {
            if (!int.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out var v))
                throw new NumberFormatException("For input string: \"" + s + "\"");
            return v;
        }
    }

    public sealed class String : Object
    {
        public String() : base(string.Empty) { }

        public String(string value) : base(value) { }

        public Class Class => Class.Of(typeof(String));

        /// <summary>
        /// Indexes out of range throw .NET's ArgumentOutOfRangeException here, not the
        /// StringIndexOutOfBoundsException that Java throws.
        /// </summary>
        public string Substring(int start, int end) => ((string)Value).Substring(start, end - start);
    }

    /// <summary>A Java class. Only the classes that exist here (the wrapped .NET ones) can be found by name.</summary>
    public sealed class Class : Object
    {
        readonly Type _type;

        Class(Type type) { _type = type; }

        internal static Class Of(Type type) => new Class(type);

        /// <summary>No Java class can be loaded by name here: there is no Java VM.</summary>
        public static Class ForName(string className) => throw new ClassNotFoundException(className);

        /// <summary>
        /// This always throws, even for a method the class has. In Java, getMethod finds any public
        /// method of the class.
        /// </summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes) =>
            throw new NoSuchMethodException(_type.Name + "." + name);
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class ClassNotFoundException : Exception { public ClassNotFoundException(string m) : base(m) { } }
    public class NoSuchMethodException : Exception { public NoSuchMethodException(string m) : base(m) { } }
    public class IllegalAccessException : Exception { public IllegalAccessException(string m) : base(m) { } }
    public class NullPointerException : RuntimeException { public NullPointerException(string m) : base(m) { } }
    public class NumberFormatException : RuntimeException { public NumberFormatException(string m) : base(m) { } }
    public class IndexOutOfBoundsException : RuntimeException { public IndexOutOfBoundsException(string m) : base(m) { } }
}

namespace Java.Lang.Reflect
{
    /// <summary>A Java method; none can be looked up here (see Class.GetMethod), so none is ever invoked.</summary>
    public abstract class Method : Java.Lang.Object
    {
        public abstract Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args);
    }

    public class InvocationTargetException : Java.Lang.Exception { public InvocationTargetException(string m) : base(m) { } }
}

namespace Java.IO
{
    /// <summary>A path on the file system of the machine that plays the phone.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        /// <summary>
        /// This changes read permission for owner, group and others, and gives false for a
        /// directory. Java's one-argument setReadable changes only the owner's permission and also
        /// works on directories.
        /// </summary>
        public bool SetReadable(bool readable)
        {
            if (!System.IO.File.Exists(Path)) return false;
            if (OperatingSystem.IsWindows()) return true;
            var mode = System.IO.File.GetUnixFileMode(Path);
            var read = System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.GroupRead | System.IO.UnixFileMode.OtherRead;
            System.IO.File.SetUnixFileMode(Path, readable ? mode | read : mode & ~read);
            return true;
        }

        public override string ToString() => Path;
    }

    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) { Path = path; }

        internal string Path { get; }
    }

    public class FileInputStream : Java.Lang.Object
    {
        public FileInputStream(File file)
        {
            if (!System.IO.File.Exists(file.Path)) throw new FileNotFoundException(file.Path);
            FD = new FileDescriptor(file.AbsolutePath);
        }

        public FileDescriptor FD { get; }
    }

    public class IOException : Java.Lang.Exception { public IOException(string m) : base(m) { } }
    public class FileNotFoundException : IOException { public FileNotFoundException(string m) : base(m) { } }
}

namespace Java.Util
{
    /// <summary>The phone's locale: the culture the program runs under.</summary>
    public sealed class Locale : Java.Lang.Object
    {
        readonly System.Globalization.CultureInfo _culture;

        internal Locale(System.Globalization.CultureInfo culture) { _culture = culture; }

        /// <summary>The culture of the program, or en_US (a phone's default) when the machine sets none.</summary>
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentUICulture.Name.Length == 0
            ? System.Globalization.CultureInfo.GetCultureInfo("en-US") : System.Globalization.CultureInfo.CurrentUICulture);

        public string Language => _culture.TwoLetterISOLanguageName;

        public string Country
        {
            get
            {
                var name = _culture.Name;
                var dash = name.LastIndexOf('-');
                return dash < 0 ? "" : name.Substring(dash + 1).ToUpperInvariant();
            }
        }

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
