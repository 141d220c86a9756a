// Stand-in for Mono.Android (Java.*): only the members this app calls.
using System;

namespace Java.Lang
{
    public class Object : global::Android.Runtime.IJavaObject
    {
    }
}

namespace Java.Util
{
    public class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name)
        {
            return new UUID(Guid.Parse(name));
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Ignores readable and changes no permission, only reporting whether the file exists;
        /// Java's setReadable sets the owner's read permission and returns whether that succeeded.
        /// </summary>
        public bool SetReadable(bool readable)
        {
            return System.IO.File.Exists(Path);
        }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }
}
