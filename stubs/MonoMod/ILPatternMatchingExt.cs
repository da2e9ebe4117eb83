// Stand-in for MonoMod's ILPatternMatchingExt: instruction tests for ILCursor searches. Members
// match by declaring type full name and member name, as MonoMod does.
using System;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public static class ILPatternMatchingExt
    {
        public static bool MatchLdarg(this Instruction instr, int value) => instr.MatchLdarg(out int v) && v == value;
        public static bool MatchLdarg(this Instruction instr, out int value)
        {
            var code = instr.OpCode.Code;
            bool ok = code >= Code.Ldarg_0 && code <= Code.Ldarg_3 || code == Code.Ldarg || code == Code.Ldarg_S;
            value = !ok ? 0 : instr.Operand is ParameterDefinition p ? p.Sequence : instr.Operand == null ? code - Code.Ldarg_0 : Convert.ToInt32(instr.Operand);
            return ok;
        }

        public static bool MatchLdcI4(this Instruction instr, out int value)
        {
            var code = instr.OpCode.Code;
            bool ok = code >= Code.Ldc_I4_M1 && code <= Code.Ldc_I4;
            value = !ok ? 0 : code == Code.Ldc_I4 || code == Code.Ldc_I4_S ? Convert.ToInt32(instr.Operand) : code - Code.Ldc_I4_0;
            return ok;
        }

        public static bool MatchLdsfld(this Instruction instr, FieldInfo field) => Member(instr, Code.Ldsfld, field.DeclaringType, field.Name);

        public static bool MatchCall<T>(this Instruction instr, string name) => Member(instr, Code.Call, typeof(T), name);
        public static bool MatchCallvirt<T>(this Instruction instr, string name) => Member(instr, Code.Callvirt, typeof(T), name);

        static bool Member(Instruction instr, Code code, Type type, string name) =>
            instr.OpCode.Code == code && instr.Operand is MemberReference m && m.Name == name && SameType(m.DeclaringType, type);

        // Overloads told apart by parameter types; generic parameters match anything.
        static bool Call(Instruction instr, Code code, MethodBase method)
        {
            var ps = method.GetParameters();
            return Member(instr, code, method.DeclaringType, method.Name) && instr.Operand is MethodReference m
                && m.Parameters.Count == ps.Length && m.Parameters.Select((p, i) => SameType(p.ParameterType, ps[i].ParameterType)).All(b => b);
        }

        static bool SameType(TypeReference r, Type t)
        {
            r = r.GetElementType();
            while (t.HasElementType) t = t.GetElementType();
            if (r.IsGenericParameter || t.IsGenericParameter) return true;
            if (t.IsGenericType) t = t.GetGenericTypeDefinition();
            return r.FullName == t.FullName.Replace('+', '/');
        }
    }
}
