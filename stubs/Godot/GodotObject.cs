// Stand-in for the Godot engine's object model (GodotSharp): objects whose members are reached by
// name through Get/Set/Call, Variant, StringName, Callable, ClassDB, Error and GD. Not the engine.
using System.Reflection;

namespace Godot;

public class GodotObject : IDisposable
{
    private bool _freed;

    public Variant Get(StringName property) =>
        FindProperty(property) is { } info ? Variant.From(info.GetValue(this)) : default;

    public void Set(StringName property, Variant value)
    {
        if (FindProperty(property) is { } info)
            info.SetValue(this, value.As(info.PropertyType));
    }

    public Variant Call(StringName method, params Variant[] args)
    {
        // A name matches a C# method either as given or converted from snake_case to PascalCase,
        // and the first method with the same argument count is used. Godot instead looks the
        // method up by its registered name.
        var info = GetType().GetMethods().FirstOrDefault(m =>
            (m.Name == method.ToString() || m.Name == ToPascalCase(method)) && m.GetParameters().Length == args.Length);
        if (info == null)
        {
            GD.PrintErr($"Invalid call. Nonexistent function '{method}' in base '{GetClass()}'.");
            return default;
        }
        var parameters = info.GetParameters();
        try
        {
            return Variant.From(info.Invoke(this, args.Select((a, i) => a.As(parameters[i].ParameterType)).ToArray()));
        }
        catch (TargetInvocationException ex)
        {
            GD.PrintErr($"Error calling '{method}' in base '{GetClass()}': {ex.InnerException}");
            return default;
        }
    }

    /// <summary>The engine class: the nearest base type that is part of the engine.</summary>
    public string GetClass()
    {
        var type = GetType();
        while (type.Assembly != typeof(GodotObject).Assembly)
            type = type.BaseType!;
        return type.Name;
    }

    /// <summary>
    /// Free only sets the flag that IsInstanceValid reads; unlike Godot, nothing is destroyed.
    /// </summary>
    public virtual void Free() => _freed = true;

    public static bool IsInstanceValid(GodotObject? instance) => instance != null && !instance._freed;

    /// <summary>
    /// Dispose does nothing in this stub, unlike GodotSharp, which releases the native handle.
    /// </summary>
    public void Dispose() { }

    private PropertyInfo? FindProperty(StringName name) =>
        GetType().GetProperty(name.ToString()) ?? GetType().GetProperty(ToPascalCase(name));

    private static string ToPascalCase(StringName name) =>
        string.Concat(name.ToString().Split('_').Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p[1..]));
}

public sealed class StringName
{
    private readonly string _name;
    public StringName(string name) => _name = name;
    public static implicit operator StringName(string name) => new(name);
    public override string ToString() => _name;
}

public readonly struct Variant
{
    private readonly object? _value;
    private Variant(object? value) => _value = value is Enum e ? Convert.ToInt64(e) : value;

    public static Variant From<T>(T value) => new(value);
    public T As<T>() => (T)As(typeof(T))!;
    public GodotObject? AsGodotObject() => _value as GodotObject;
    public string AsString() => _value?.ToString() ?? "";

    internal object? As(Type type)
    {
        if (type == typeof(Variant)) return this;
        if (_value == null || type.IsInstanceOfType(_value)) return _value;
        var target = Nullable.GetUnderlyingType(type) ?? type;
        return target.IsEnum ? Enum.ToObject(target, Convert.ToInt64(_value)) : Convert.ChangeType(_value, target);
    }

    public static implicit operator Variant(string value) => new(value);
    public static implicit operator Variant(bool value) => new(value);
    public static implicit operator Variant(int value) => new(value);
    public static implicit operator Variant(GodotObject? value) => new(value);
    public static explicit operator int(Variant value) => Convert.ToInt32(value._value);
}

public readonly struct Callable
{
    private readonly Action _action;
    private Callable(Action action) => _action = action;
    public static Callable From(Action action) => new(action);
    /// <summary>Queued until the scene tree's next frame.</summary>
    public void CallDeferred() => SceneTree.Deferred.Enqueue(_action);
}

public static class ClassDB
{
    /// <summary>Makes an engine class (Spine's among them) by name; nil for an unknown name.</summary>
    public static Variant Instantiate(StringName @class) =>
        typeof(GodotObject).Assembly.GetType("Godot." + @class) is { } type
            ? Variant.From(Activator.CreateInstance(type))
            : default;
}

/// <summary>Godot's error codes (the values this project meets).</summary>
public enum Error
{
    Ok = 0,
    FileNotFound = 7,
    FileCorrupt = 16,
}

public static class GD
{
    public static void Print(string what) => Console.WriteLine(what);
    public static void PrintErr(string what) => Console.Error.WriteLine(what);
}
