// Stand-in for ReactiveUI.Fody's weaver (the package is not served): rewrites the setter of
// every [Reactive] auto-property of an IReactiveObject (ReactiveObject) type into
// `this.RaiseAndSetIfChanged(ref backingField, value, "Name")`, so it raises PropertyChanged
// when the value changes.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
    public override IEnumerable<string> GetAssembliesForScanning() => new[] { "ReactiveUI" };

    /// <summary>
    /// Only [Reactive] setters are rewritten here. ReactiveUI.Fody's weaver also rewrites
    /// [ObservableAsProperty] properties to read from a helper, but this stub leaves them as plain
    /// auto-properties.
    /// </summary>
    public override void Execute()
    {
        var raiseAndSet = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
            .Methods.Single(m => m.Name == "RaiseAndSetIfChanged" && m.Parameters.Count == 4));

        foreach (var type in ModuleDefinition.GetTypes())
        foreach (var property in type.Properties.Where(p => p.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute")))
        {
            var field = type.Fields.SingleOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
            if (field == null || property.SetMethod == null || field.IsStatic || type.HasGenericParameters || !IsReactiveObject(type))
                throw new WeavingException($"[Reactive] {type.FullName}.{property.Name} is not an instance auto-property with a setter on a non-generic IReactiveObject type.");

            var call = new GenericInstanceMethod(raiseAndSet);
            call.GenericArguments.Add(type);
            call.GenericArguments.Add(property.PropertyType);

            var body = property.SetMethod.Body;
            body.Instructions.Clear();
            body.Variables.Clear();
            body.ExceptionHandlers.Clear();
            var il = body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, field);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, call);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
            WriteDebug($"[Reactive] {type.FullName}.{property.Name} woven");
        }
    }

    private static bool IsReactiveObject(TypeDefinition type)
    {
        for (; type != null; type = type.BaseType?.Resolve())
            if (type.Interfaces.Any(i => i.InterfaceType.FullName == "ReactiveUI.IReactiveObject"))
                return true;
        return false;
    }
}
