// Replaces the ReactiveUI.Fody package (its Fody weaver). For every auto-property marked
// [ReactiveUI.Fody.Helpers.Reactive], the setter body becomes
//     this.RaiseAndSetIfChanged(ref <backing field>, value, "Name");
// (ReactiveUI's IReactiveObjectExtensions), so setting a different value raises PropertyChanging and PropertyChanged.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public class ModuleWeaver : BaseModuleWeaver
{
    public override IEnumerable<string> GetAssembliesForScanning() { yield return "ReactiveUI"; }

    public override bool ShouldCleanReference => false;

    public override void Execute()
    {
        var raiseAndSet = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
            .Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));
        // Only [Reactive] properties are woven here; [ObservableAsProperty] ones are left
        // unchanged, whereas the ReactiveUI.Fody weaver also rewrites those, and ToPropertyEx in
        // this stub's helpers sets their backing field by reflection instead.
        foreach (var type in ModuleDefinition.GetTypes())
        foreach (var prop in type.Properties.Where(p => p.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute")))
        {
            var field = type.Fields.FirstOrDefault(f => f.Name == $"<{prop.Name}>k__BackingField");
            if (field == null || prop.SetMethod == null)
                throw new WeavingException($"[Reactive] {type.FullName}.{prop.Name} must be an auto-property with a setter");
            TypeReference self = type.HasGenericParameters ? type.MakeGenericInstanceType(type.GenericParameters.ToArray()) : type;
            var fieldRef = new FieldReference(field.Name, field.FieldType, self);
            var call = new GenericInstanceMethod(raiseAndSet);
            call.GenericArguments.Add(self);
            call.GenericArguments.Add(prop.PropertyType);

            var body = prop.SetMethod.Body;
            body.Instructions.Clear();
            body.Variables.Clear();
            body.ExceptionHandlers.Clear();
            var il = body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, fieldRef);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, prop.Name);
            il.Emit(OpCodes.Call, call);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
        }
    }
}
