/*
 * Rewrites compiled job assemblies with Mono.Cecil so job data can be handed to Burst code in the
 * DOTS runtime. GenerateMarshalJobType builds a blittable mirror struct for a job type when any
 * field needs changing: bool becomes byte and DisposeSentinel becomes IntPtr. PatchMarshalJob then
 * generates MarshalToBurst and MarshalFromBurst on that mirror, which copy field by field in each
 * direction. It also patches the job's generated getter methods so that each returns a delegate to
 * the matching method for its own concrete job type. PatchGetUnmanagedJobSize patches the size
 * getter the same way, through IterativelyAddOrExpandIfElse. Initialize must run first because
 * every path reads the static caches and Cecil references it fills.
 */
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using Burst.Compiler.IL;
using Burst.Compiler.IL.Diagnostics;
using Burst.Compiler.IL.Helpers;
using Unity.IL2CPP.ILPreProcessor;
using System;
using System.CodeDom.Compiler;

namespace Burst.Bcl
{
    /// <summary>
    /// All state is static, so one Initialize call covers every later call until the next
    /// Initialize resets the caches.
    /// </summary>
    public static class MarshallingForDotsRuntime
    {
        // The suffix to apply when generating types with DOTS Marshalling.
        const string MarshallingTypeSuffix = "_Marshaler";
        // The namespace to put generated types for DOTS Marshalling.
        const string MarshallingTypesNamespace = "__Burst__.BurstMarshallingTypes";

        // Cache to store mapping of original type name to new marshalable type.
        private static Dictionary<string, TypeReference> _marshalTypeCache;
        // Cache that contains the set of types that have been promoted to public
        private static HashSet<TypeReference> _promotedTypeCache;

        // Cecil specific type references returned by the initialization function
        private static PointerType _pointerType;
        /// <summary>
        /// Constructor of MonoPInvokeCallbackAttribute, attached to both generated marshal methods.
        /// </summary>
        private static MethodDefinition _monoPInvokeAttributeCtorDef;
        /// <summary>
        /// Constructor of ArgumentException taking a single string, used by the throwing fallback
        /// body built in IterativelyAddOrExpandIfElse.
        /// </summary>
        private static MethodDefinition _argumentExceptionStrCtorDef;
        /// <summary>
        /// Base type of the per-module PInvokeStorage class.
        /// </summary>
        private static TypeReference _objectTypeRef;
        /// <summary>
        /// Base type of every generated mirror struct.
        /// </summary>
        private static TypeReference _valueTypeRef;
        /// <summary>
        /// Kept as a definition so its Methods can be searched for GetTypeFromHandle, and so it can
        /// serve as the type of the local variable added to patched getters.
        /// </summary>
        private static TypeDefinition _systemTypeDef;

        /// <summary>
        /// Fills the caches and core-library references for the current set of loaded assemblies.
        /// Every other public method here depends on this having run.
        /// </summary>
        public static void Initialize(List<AssemblyDefinition> loadedAssemblies)
        {
            // Both caches are recreated, so mirror types and promotions recorded under a previous
            // assembly set are forgotten.
            _marshalTypeCache = new Dictionary<string, TypeReference>();
            _promotedTypeCache = new HashSet<TypeReference>();

            // The library name found by the System.Void probe is reused for ArgumentException,
            // Object, ValueType and Type, so all of them come from the same core library.
            string assemblyName = "mscorlib";
            TypeDefinition systemVoid = CecilExtensions.GetTypeByName(assemblyName, "System.Void", loadedAssemblies);
            if (systemVoid == null)
            {
                // fall back to the core library of newer runtimes
                assemblyName = "System.Private.CoreLib";
                systemVoid = CecilExtensions.GetTypeByName(assemblyName, "System.Void", loadedAssemblies);
            }
            // void* becomes the type of the dst and src parameters of both generated marshal
            // methods.
            _pointerType = systemVoid.MakePointerType();

            TypeDefinition monoPInvokeAttributeTypeDef = null;
            // If Unity.Runtime yields no such type, GetConstructors is called on null and throws
            // ArgumentNullException. The same attribute is then looked up in Unity.ZeroJobs
            // instead.
            try
            {
                monoPInvokeAttributeTypeDef = CecilExtensions.GetTypeByName("Unity.Runtime", "Unity.Jobs.MonoPInvokeCallbackAttribute", loadedAssemblies);
                // Takes the first constructor the attribute type declares.
                _monoPInvokeAttributeCtorDef = monoPInvokeAttributeTypeDef.GetConstructors().First();
            }
            catch (ArgumentNullException)
            {
                monoPInvokeAttributeTypeDef = CecilExtensions.GetTypeByName("Unity.ZeroJobs", "Unity.Jobs.MonoPInvokeCallbackAttribute", loadedAssemblies);
                _monoPInvokeAttributeCtorDef = monoPInvokeAttributeTypeDef.GetConstructors().First();
            }

            // find System.ArgumentException(string)
            var argumentExceptionDef = CecilExtensions.GetTypeByName(assemblyName, "System.ArgumentException", loadedAssemblies);
            // Single throws unless exactly one constructor takes one string parameter.
            _argumentExceptionStrCtorDef = argumentExceptionDef.GetConstructors().
                    Single(c => (c.Parameters.Count == 1 && c.Parameters[0].ParameterType.MetadataType == MetadataType.String));
            _objectTypeRef = CecilExtensions.GetTypeByName(assemblyName, "System.Object", loadedAssemblies);
            _valueTypeRef = CecilExtensions.GetTypeByName(assemblyName, "System.ValueType", loadedAssemblies);
            _systemTypeDef = CecilExtensions.GetTypeByName(assemblyName, "System.Type", loadedAssemblies).Resolve();
        }

        /// <summary>
        /// Returns the module's __Burst__.PInvokeStorage type and creates it on first request.
        /// Later calls for methods in the same module find it through module.GetType, so each
        /// module holds at most one.
        /// </summary>
        public static TypeDefinition GetOrCreatePInvokeStorage(MethodReference methodRef)
        {
            var module = methodRef.Module;
            var storageType = module.GetType("__Burst__.PInvokeStorage");
            if (storageType == null)
            {
                // Declared public, deriving from the imported System.Object, with the module as
                // its scope.
                storageType = new TypeDefinition("__Burst__", "PInvokeStorage", TypeAttributes.Public, module.ImportReference(_objectTypeRef) )
                {
                    Scope = module
                };
                module.Types.Add(storageType);
            }

            return storageType;
        }

        /// <summary>
        /// Returns true when a mirror type was produced. The check is reference inequality: the
        /// helper hands back the very jobDataType reference when nothing changed. Any replacement,
        /// including a cached mirror, makes the result true.
        /// </summary>
        public static bool GenerateMarshalJobType(ModuleDefinition module, TypeReference jobDataType, out TypeReference burstableJobDataType)
        {
            burstableJobDataType = GenerateMarshalJobTypeHelper(module, jobDataType, jobDataType);
            // Did we require any modifications? or do we use it as is?
            return burstableJobDataType != jobDataType;
        }

        /// <summary>
        /// Maps a type to its marshalable form, recursing through instance fields. bool maps to
        /// byte. Primitives, pointers and generic parameters stay as they are, and arrays throw.
        /// For struct Job { bool a; int b; } the result is a new Job_Marshaler { byte a; int b; }.
        /// A struct whose fields all map to themselves is returned unchanged.
        /// </summary>
        private static TypeReference GenerateMarshalJobTypeHelper(ModuleDefinition module, TypeReference typeRef, TypeReference jobType)
        {
            if (typeRef.MetadataType == MetadataType.Boolean)
            {
                // Marshal bool as a byte
                return module.TypeSystem.Byte;
            }

            if (typeRef.IsPrimitive || typeRef.IsPointer || typeRef.IsGenericParameter)
            {
                return typeRef;
            }

            // An array anywhere in the field tree, at any depth, aborts generation for the whole
            // job with this message.
            if (typeRef.IsArray)
            {
                throw new System.ArgumentException($"Found '{typeRef.FullName}' in Bursted Job type '{jobType.FullName}'. Managed fields are not acceptable for Job Data");
            }

            bool requiresNewType = false;
            // The cache key and the new type's name are the same string. The static cache is not
            // keyed by module, so a hit returns whatever reference was stored when that name was
            // first built.
            string marshalTypeName = typeRef.SanitizeTypeName() + MarshallingTypeSuffix;
            if (_marshalTypeCache.TryGetValue(marshalTypeName, out var cachedType))
            {
                return cachedType;
            }

            // Built before it is known whether a mirror is needed; it is added to the module only
            // when some field changes.
            var newTypeDef = new TypeDefinition(MarshallingTypesNamespace, marshalTypeName, TypeAttributes.Sealed | TypeAttributes.Public | TypeAttributes.SequentialLayout, module.ImportReference(_valueTypeRef));
            // The resolver substitutes the type's generic arguments into field types. For example,
            // field T x in Wrapper<bool> resolves to bool, and so becomes byte.
            TypeResolver typeResolver = TypeResolver.For(typeRef);
            TypeDefinition typeDef = typeRef.Resolve();

            // Fields are copied in declaration order, so with SequentialLayout the mirror's layout
            // follows the original field order.
            foreach (var field in typeDef.Fields)
            {
                // Don't need to marshal statics over
                if (field.IsStatic)
                {
                    continue;
                }


                var resolvedTypeRef = typeResolver.Resolve(field.FieldType);
                var newFieldTypeRef = resolvedTypeRef;

                // DisposeSentinel is collapsed to a pointer sized field
                if (resolvedTypeRef.FullName == "Unity.Collections.LowLevel.Unsafe.DisposeSentinel")
                {
                    // DisposeSentinel is not recursed into; it becomes one pointer-sized field,
                    // which MarshalFieldsHelper later zeroes.
                    newFieldTypeRef = module.TypeSystem.IntPtr;
                }
                else
                {
                    newFieldTypeRef = GenerateMarshalJobTypeHelper(module, resolvedTypeRef, jobType);
                }

                // The original name and attributes are kept, and the field is forced public.
                // MarshalFieldsHelper pairs mirror and original fields by name, so the names must
                // match.
                var newField = new FieldDefinition(field.Name, field.Attributes, module.ImportReference(newFieldTypeRef));
                newField.IsPublic = true;
                newTypeDef.Fields.Add(newField);

                // A nested struct needing no change comes back as the same reference and leaves
                // the flag false. bool turning into byte, or a nested mirror, sets it.
                requiresNewType |= resolvedTypeRef != newFieldTypeRef;
            }

            // Only generate a new type if we need it
            if (requiresNewType)
            {
                // Double check a type with the same name wasn't generated meanwhile, otherwise add this new type and make it faster for the next job
                if (!_marshalTypeCache.TryGetValue(newTypeDef.Name, out cachedType))
                {
                    module.Types.Add(newTypeDef);
                    var importedTypeRef = module.ImportReference(newTypeDef);
                    // The cache keeps the module-imported reference, and that reference is what
                    // later lookups return.
                    _marshalTypeCache.Add(newTypeDef.Name, importedTypeRef);
                    return importedTypeRef;
                }

                return cachedType;
            }

            // Returning the input reference itself is what lets GenerateMarshalJobType report that
            // no marshalling is needed.
            return typeRef;
        }

        /// <summary>
        /// Starts the recursive copy with empty access paths, meaning the fields live directly on
        /// the structs behind the two arguments.
        /// </summary>
        private static void MarshalFields(ModuleDefinition module, ILProcessor marshalToIL, ILProcessor marshalFromIL, TypeReference jobData, TypeReference marshalJobData)
        {
            List<Instruction> jobIL = new List<Instruction>();
            List<Instruction> marshalJobIL = new List<Instruction>();

            MarshalFieldsHelper(module, marshalToIL, marshalFromIL, jobData, marshalJobData, jobIL, marshalJobIL);
        }

        /// <summary>
        /// Emits the copy of each field pair into both methods. jobIL and marshalJobIL hold the
        /// ldflda chain leading from each argument to the struct currently being walked. With Job {
        /// Inner inner; } and Inner { bool flag; }, MarshalToBurst gets: ldarg.0, ldflda
        /// Job_Marshaler::inner, ldarg.1, ldflda Job::inner, ldfld Inner::flag, stfld
        /// Inner_Marshaler::flag.
        /// </summary>
        private static void MarshalFieldsHelper(ModuleDefinition module, ILProcessor marshalToIL, ILProcessor marshalFromIL, TypeReference jobData, TypeReference marshalJobData, List<Instruction> jobIL, List<Instruction> marshalJobIL)
        {
            TypeResolver jobResolver = TypeResolver.For(jobData);
            TypeResolver marshalJobResolver = TypeResolver.For(marshalJobData);

            TypeDefinition jobTypeDef = jobData.Resolve();
            TypeDefinition marshalJobTypeDef = marshalJobData.Resolve();

            // Pairs fields by sorting each side by name and zipping. The mirror therefore needs
            // exactly the same instance field names as the original, or fields shift onto the
            // wrong partners. Zip stops at the shorter list.
            var fieldsToMarshal =
                jobTypeDef.Fields.Where(f => !f.IsStatic).OrderBy(f => f.Name).Zip(
                    marshalJobTypeDef.Fields.OrderBy(f => f.Name),
                    (j, b) => new { JobDataField = j, MarshalJobDataField = b }
                );

            foreach (var job in fieldsToMarshal)
            {
                if (job.JobDataField.IsStatic || job.MarshalJobDataField.IsStatic)
                {
                    throw new AssertionException($"Found a static field while generating the Marshal function for type '{jobData.FullName}'");
                }

                // Field types are resolved against each struct's generic arguments, then imported
                // into the module that receives the marshal methods.
                var fieldTypeRef = jobResolver.Resolve(job.JobDataField.FieldType);
                fieldTypeRef = CreateImportedType(module, fieldTypeRef);

                var marshalFieldTypeRef = marshalJobResolver.Resolve(job.MarshalJobDataField.FieldType);
                marshalFieldTypeRef = CreateImportedType(module, marshalFieldTypeRef);

                // Ensure that all nested types that the Marshal needs has to be publicly accessible to assign to.
                MakeAllNestedTypesAndFieldsPublic(fieldTypeRef, jobResolver);

                // && binds tighter than ||. Primitives and pointers are copied directly, and so is
                // any value type whose counterpart is not a generated mirror, in one ldfld/stfld
                // of the whole struct. The else branch handles DisposeSentinel and fields whose
                // type has a mirror.
                if (fieldTypeRef.IsPrimitive || fieldTypeRef.IsPointer || CecilExtensions.IsValueType(fieldTypeRef) && marshalFieldTypeRef.Namespace != MarshallingTypesNamespace)
                {
                    // In MarshalToBurst, argument 0 (dst) is the mirror and argument 1 (src) is
                    // the original job data; the field is loaded from src and stored through dst.
                    marshalToIL.Emit(OpCodes.Ldarg_0);
                    foreach (var inst in marshalJobIL)
                    {
                        marshalToIL.Append(inst);
                    }
                    marshalToIL.Emit(OpCodes.Ldarg_1);
                    foreach (var inst in jobIL)
                    {
                        marshalToIL.Append(inst);
                    }
                    marshalToIL.Emit(OpCodes.Ldfld, module.ImportReference(jobResolver.Resolve(job.JobDataField)));
                    marshalToIL.Emit(OpCodes.Stfld, module.ImportReference(marshalJobResolver.Resolve(job.MarshalJobDataField)));

                    // MarshalFromBurst runs the other way: dst is the original job data and src is
                    // the mirror.
                    marshalFromIL.Emit(OpCodes.Ldarg_0);
                    foreach (var inst in jobIL)
                    {
                        marshalFromIL.Append(inst);
                    }
                    marshalFromIL.Emit(OpCodes.Ldarg_1);
                    foreach (var inst in marshalJobIL)
                    {
                        marshalFromIL.Append(inst);
                    }
                    marshalFromIL.Emit(OpCodes.Ldfld, module.ImportReference(marshalJobResolver.Resolve(job.MarshalJobDataField)));
                    marshalFromIL.Emit(OpCodes.Stfld, module.ImportReference(jobResolver.Resolve(job.JobDataField)));
                }
                else
                {
                    // Collapse DisposeSentinel out
                    if (job.JobDataField.FieldType.FullName == "Unity.Collections.LowLevel.Unsafe.DisposeSentinel")
                    {
                        marshalToIL.Emit(OpCodes.Ldarg_0);
                        foreach (var inst in marshalJobIL)
                        {
                            marshalToIL.Append(inst);
                        }
                        marshalToIL.Emit(OpCodes.Ldflda, CreateImportedType(module, marshalJobResolver.Resolve(job.MarshalJobDataField)));
                        marshalToIL.Emit(OpCodes.Initobj, module.TypeSystem.IntPtr);
                    }
                    else
                    {
                        // Push one ldflda per side and recurse into the nested pair. The RemoveAt
                        // calls afterwards pop them, so sibling fields at this level reuse the
                        // shorter path.
                        jobIL.Add(Instruction.Create(OpCodes.Ldflda, CreateImportedType(module, jobResolver.Resolve(job.JobDataField))));
                        marshalJobIL.Add(Instruction.Create(OpCodes.Ldflda, CreateImportedType(module, marshalJobResolver.Resolve(job.MarshalJobDataField))));

                        MarshalFieldsHelper(module, marshalToIL, marshalFromIL, fieldTypeRef, marshalFieldTypeRef, jobIL, marshalJobIL);

                        marshalJobIL.RemoveAt(marshalJobIL.Count - 1);
                        jobIL.RemoveAt(jobIL.Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Creates two public static methods of the form (void* dst, void* src) with the callback
        /// attribute. Their bodies are filled by MarshalFields and terminated with ret, and the
        /// methods are added to the mirror's definition.
        /// </summary>
        private static (MethodDefinition, MethodDefinition) GenerateMarshalJobMethod(ModuleDefinition module, TypeReference jobData, TypeReference marshalJobData)
        {
            var marshalToBurstMethod = new MethodDefinition("MarshalToBurst", MethodAttributes.Static | MethodAttributes.Public | MethodAttributes.HideBySig, module.TypeSystem.Void);
            marshalToBurstMethod.Parameters.Add(new ParameterDefinition("dst", ParameterAttributes.None, module.ImportReference(_pointerType)));
            marshalToBurstMethod.Parameters.Add(new ParameterDefinition("src", ParameterAttributes.None, module.ImportReference(_pointerType)));
            marshalToBurstMethod.CustomAttributes.Add(new CustomAttribute(module.ImportReference(_monoPInvokeAttributeCtorDef)));

            var marshalFromBurstMethod = new MethodDefinition("MarshalFromBurst", MethodAttributes.Static | MethodAttributes.Public | MethodAttributes.HideBySig, module.TypeSystem.Void);
            marshalFromBurstMethod.Parameters.Add(new ParameterDefinition("dst", ParameterAttributes.None, module.ImportReference(_pointerType)));
            marshalFromBurstMethod.Parameters.Add(new ParameterDefinition("src", ParameterAttributes.None, module.ImportReference(_pointerType)));
            marshalFromBurstMethod.CustomAttributes.Add(new CustomAttribute(module.ImportReference(_monoPInvokeAttributeCtorDef)));

            var marshalToIL = marshalToBurstMethod.Body.GetILProcessor();
            var marshalFromIL = marshalFromBurstMethod.Body.GetILProcessor();

            // Bodies are emitted against the mirror's module, the same module that receives both
            // methods.
            MarshalFields(marshalJobData.Module, marshalToIL, marshalFromIL, jobData, marshalJobData);

            marshalToIL.Emit(OpCodes.Ret);
            marshalFromIL.Emit(OpCodes.Ret);

            var marshalJobDef = marshalJobData.Resolve();
            marshalJobDef.Methods.Add(marshalToBurstMethod);
            marshalJobDef.Methods.Add(marshalFromBurstMethod);

            return (marshalToBurstMethod, marshalFromBurstMethod);
        }

        // Patch the generated marshal delegate getters of the job type to return the delegates for this job type
        public static void PatchMarshalJob(TypeDefinition jobUtilityDef, TypeReference jobWrapperTypeRef, TypeReference userJobTypeRef, TypeReference marshalJobType, bool needsMarshalling)
        {
            // The job and its wrapper are opened up because the generated marshal code reads and
            // writes their fields from another type.
            var jobTypeDef = userJobTypeRef.Resolve();
            var wrapperTypeDef = jobWrapperTypeRef.Resolve();

            ForceTypeMembersAsPublic(jobTypeDef);
            ForceTypeMembersAsPublic(wrapperTypeDef);

            // The to-Burst getter is found by either of two name fragments, and First throws if
            // neither exists. The from-Burst getter is optional, and a null result skips it below.
            var getMarshalToBurstMethodDef = jobTypeDef.Methods.First(mdef => mdef.FullName.Contains("GetMarshalToBurstMethod_Gen") || mdef.FullName.Contains("GetMarshalMethod_Gen"));
            var getMarshalFromBurstMethodDef = jobTypeDef.Methods.FirstOrDefault(mdef => mdef.FullName.Contains("GetMarshalFromBurstMethod_Gen"));
            var module = getMarshalToBurstMethodDef.Module;

            // The delegate type is the nested ManagedJobMarshalDelegate of jobUtilityDef. Its
            // first method is taken as the constructor passed to newobj.
            var monoPInvokeDelegateDef = module.ImportReference(jobUtilityDef.NestedTypes.First(i => i.Name == "ManagedJobMarshalDelegate")).Resolve();
            var monoPInvokeDelegateCtorDef = module.ImportReference(monoPInvokeDelegateDef.Methods[0]);

            if (needsMarshalling)
            {
                // The marshal methods are generated from the wrapper type, while the branch added
                // to each getter tests against the user job type.
                var (marshalToBurstMethod, marshalFromBurstMethod) = GenerateMarshalJobMethod(marshalJobType.Module, jobWrapperTypeRef, marshalJobType);

                var marshalToBurst = new List<Instruction>();
                // ldnull followed by ldftn and newobj builds a delegate over a static method with
                // a null target; the getter then returns it.
                marshalToBurst.Add(Instruction.Create(OpCodes.Ldnull));
                marshalToBurst.Add(Instruction.Create(OpCodes.Ldftn, module.ImportReference(marshalToBurstMethod)));
                marshalToBurst.Add(Instruction.Create(OpCodes.Newobj, monoPInvokeDelegateCtorDef));
                marshalToBurst.Add(Instruction.Create(OpCodes.Ret));

                IterativelyAddOrExpandIfElse(getMarshalToBurstMethodDef, userJobTypeRef, marshalToBurst);

                if (getMarshalFromBurstMethodDef != null)
                {
                    var marshalFromBurst = new List<Instruction>();
                    marshalFromBurst.Add(Instruction.Create(OpCodes.Ldnull));
                    marshalFromBurst.Add(Instruction.Create(OpCodes.Ldftn, module.ImportReference(marshalFromBurstMethod)));
                    marshalFromBurst.Add(Instruction.Create(OpCodes.Newobj, monoPInvokeDelegateCtorDef));
                    marshalFromBurst.Add(Instruction.Create(OpCodes.Ret));

                    IterativelyAddOrExpandIfElse(getMarshalFromBurstMethodDef, userJobTypeRef, marshalFromBurst);
                }
            }
            else
            {
                // Jobs that need no marshalling return a null delegate
                var retNullify = new List<Instruction>();
                retNullify.Add(Instruction.Create(OpCodes.Ldnull));
                retNullify.Add(Instruction.Create(OpCodes.Ret));

                IterativelyAddOrExpandIfElse(getMarshalToBurstMethodDef, userJobTypeRef, retNullify);
                if (getMarshalFromBurstMethodDef != null)
                {
                    IterativelyAddOrExpandIfElse(getMarshalFromBurstMethodDef, userJobTypeRef, retNullify);
                }
            }
        }

        // Patch the generated GetUnmanagedJobSize of the job type to return the size for this job type
        public static void PatchGetUnmanagedJobSize(TypeReference userJobStructRef, int unmanagedJobStructSize)
        {
            // First throws if the type has no method whose name contains GetUnmanagedJobSize_Gen.
            TypeDefinition jobTypeDef = userJobStructRef.Resolve();
            var getUnmanagedJobSizeMethodDef = jobTypeDef.Methods.First(mdef => mdef.FullName.Contains("GetUnmanagedJobSize_Gen"));

            var retUnmanagedJobSize = new List<Instruction>();
            // The new branch for this job type returns the size as an int32 constant.
            retUnmanagedJobSize.Add(Instruction.Create(OpCodes.Ldc_I4, unmanagedJobStructSize));
            retUnmanagedJobSize.Add(Instruction.Create(OpCodes.Ret));

            IterativelyAddOrExpandIfElse(getUnmanagedJobSizeMethodDef, userJobStructRef, retUnmanagedJobSize);
        }

        // If exists we modify existing if-else structure with an additional else-if. If it doesn't exist we generate new structure
        public static MethodDefinition IterativelyAddOrExpandIfElse(MethodDefinition methodToModify, TypeReference typeToCompareTo, List<Instruction> instructionsForBodyOfIf)
        {
            ModuleDefinition module = methodToModify.Module;
            var il = methodToModify.Body.GetILProcessor();
            TypeReference typeToCompareToRef = CreateImportedType(module, typeToCompareTo);
            TypeDefinition declaringType = methodToModify.DeclaringType;

            // e.g. We want to change something like this (shown in pseudo-code)
            // else if ( returnType == typeof(UserTypeA) )
            // {
            //      return maybe_prev_exist_ret_val;
            // }
            // else if ( returnType == typeof(UserTypeB) )
            // {
            //      return maybe_prev_exist_ret_val;
            // }
            // else       <--- (the last else that's automatically generated for GetUnmanaged*)

            if ( methodToModify.Body.Instructions[0].OpCode == OpCodes.Ldarg_0 )
            {
                // Reads System.Type.GetTypeFromHandle, the call that turns the ldtoken of the
                // compared type into a Type for ceq.
                var typeGetTypeFromHandle = module.ImportReference(_systemTypeDef.Methods.First(m => m.Parameters.Count == 1 && m.Name == "GetTypeFromHandle"));
                var firstRetValNotNull    = methodToModify.Body.Instructions[methodToModify.Body.Instructions.Count - 2];

                // Sanity check of these preconditions in case the compiler is doing something strange
                if (methodToModify.Body.Instructions.Count < 5)
                {
                    throw new AssertionException("GetUnmanagedJobSize does not contain the correct number of instructions for inserting a new condition");
                }

                // instructions[4] and instructions[5] instructions should always be conditions "typeof(T) == ?". If the compiler has changed code generation we need to modify code gen
                var firstConditionInst = methodToModify.Body.Instructions[5];
                // A patched body has exactly the one System.Type local added by the fallback path,
                // so any other count means the body was not produced here.
                if ( methodToModify.Body.Variables.Count != 1 )
                {
                    throw new AssertionException("Incorrect number of local variables set in GetUnmanagedJobSize.");
                }
                var typeOfVariable = methodToModify.Body.Variables[0];
                if (firstConditionInst.OpCode != OpCodes.Ldloc_0)
                {
                    throw new AssertionException("Incorrect condition structure in GetUnmanagedJobSize for injecting new condition");
                }

                // Inject a new code block into the method at the end. This will be executed
                // when it comes the structure walk-through (shown above)
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Ldloc_0));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Ldtoken, typeToCompareToRef));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Call,  typeGetTypeFromHandle));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Ceq));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Brfalse, firstConditionInst)); // jump to next instruction
                foreach ( var inst in instructionsForBodyOfIf )
                {
                    // Each body instruction has its operand re-imported into this module before
                    // insertion.
                    il.InsertBefore(firstConditionInst, FixupOperandImports(inst, module));
                }
            }
            else
            {
                // No previous interesting methods. This can happen if all the user-types are blittable and don't
                // have marshalling information associated with them
                methodToModify.Body.Instructions.Clear();
                il.Emit(OpCodes.Nop);
                il.Emit(OpCodes.Ldstr, "No marshalling information has been generated for job type");
                il.Emit(OpCodes.Newobj, module.ImportReference(_argumentExceptionStrCtorDef));
                il.Emit(OpCodes.Throw);

                // Change the method entirely. We're not going to be able re-use the same structure because
                // we don't know if the compiler has generated some new blend of instructions/variables given a new set of condition
                // checks within the method body. The best we can do is just throw
                TypeReference marshalType = declaringType;

                // ldobj and box need the declaring type instantiated over its own parameters, e.g.
                // Job<T> rather than the open definition.
                if (declaringType.HasGenericParameters)
                {
                    var gpDeclaringType = new List<GenericParameter>();

                    foreach (var genericParam in declaringType.GenericParameters)
                    {
                        gpDeclaringType.Add(genericParam);
                    }

                    marshalType = module.ImportReference(declaringType.MakeGenericInstanceType(gpDeclaringType.ToArray()));
                }

                // Quick access to object
                var objectTypeDef                = module.TypeSystem.Object.Resolve();
                var typeOfTypeGetTypeFromHandle  = module.ImportReference(_systemTypeDef.Methods.First(m => m.Parameters.Count == 1 && m.Name == "GetTypeFromHandle"));
                var typeOfTypeGetTypeFromObject  = module.ImportReference(objectTypeDef.Methods.First(m => m.Parameters.Count == 0 && m.Name == "GetType"));

                // Local 0 holds the runtime Type of the value at argument 0, compared in each
                // branch.
                methodToModify.Body.Variables.Add(new VariableDefinition(module.ImportReference(_systemTypeDef)));
                methodToModify.Body.InitLocals = true;

                // Create a de-virtualized call instruction to 'GetUnmanagedJobSize(type)' when 'getType(T)' is not able to be specialized by burst. Because GetUnmanagedSize
                // is called from an interface it's not possible to statically know what 'T' is, so Burst is forced to fall into a default case.
                //
                // Below we back-invoke this method after doing a dynamic lookup to the concrete type associated with 'T'
                if (methodToModify.Body.Instructions.Count < 4)
                {
                    throw new AssertionException("The default case for GetUnmanagedJobSize does not contain the correct number of instructions");
                }

                // Index 1 is the ldstr that starts the throw. The nop at index 0 becomes ldarg.0,
                // and the type test is inserted before the ldstr. Resulting layout: ldarg.0,
                // ldobj, box, GetType, stloc.0, ldloc.0, ldtoken, GetTypeFromHandle, ceq, brfalse,
                // body, then the throw; ldloc.0 lands at index 5.
                var firstConditionInst = methodToModify.Body.Instructions[1];
                var loadArg0Instruction = Instruction.Create(OpCodes.Ldarg_0);
                methodToModify.Body.Instructions[0] = loadArg0Instruction;
                // Loads the value argument 0 points to and boxes it, so Object.GetType returns its
                // runtime type.
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Ldobj, marshalType));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Box, marshalType));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Call, typeOfTypeGetTypeFromObject));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Stloc_0));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Ldloc_0));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Ldtoken, typeToCompareToRef));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Call,  typeOfTypeGetTypeFromHandle));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Ceq));
                il.InsertBefore(firstConditionInst, Instruction.Create(OpCodes.Brfalse, firstConditionInst)); // jump to next instruction
                foreach (var inst in instructionsForBodyOfIf)
                {
                    il.InsertBefore(firstConditionInst, FixupOperandImports(inst, module));
                }
            }

            // Re-encodes branch and macro opcodes after the insertions have shifted offsets.
            methodToModify.Body.Optimize();

            return methodToModify;
        }

        // Recast the imported method, field, and types to concrete instances of the type.
        static Instruction FixupOperandImports(Instruction inst, ModuleDefinition module)
        {
            var operand = inst.Operand;

            if ( operand is MethodReference associatedMethod )
            {
                inst.Operand = module.ImportReference(associatedMethod);
            }
            else if ( operand is FieldReference associatedField )
            {
                inst.Operand = module.ImportReference(associatedField);
            }
            else if ( operand is TypeReference associatedType )
            {
                inst.Operand = module.ImportReference(associatedType);
            }

            return inst;
        }

        /// <summary>
        /// Makes the type's definition, any concrete generic argument definitions, their declaring
        /// types and their instance fields public, so generated code in another type can assign
        /// them. Types already in _promotedTypeCache are skipped.
        /// </summary>
        private static void MakeAllNestedTypesAndFieldsPublic(TypeReference type, TypeResolver typeResolver)
        {
            // Skip if already publicified
            if (_promotedTypeCache.Contains(type))
                return;

            var typeDef                = type.Resolve();

            if (type.IsGenericInstance)
            {
                var gp = type as GenericInstanceType;

                foreach (var gparam in gp.GenericArguments)
                {
                    // Open generic parameters have no definition to promote.
                    if ( gparam.IsGenericParameter )
                        continue;

                    var resolvedGenericParam = typeResolver.Resolve(gparam);

                    if (!_promotedTypeCache.Contains(type))
                    {
                        var genericTypeDef = resolvedGenericParam.Resolve();
                        ForceTypeAsPublic(genericTypeDef);
                        ForceTypeMembersAsPublic(genericTypeDef);

                        _promotedTypeCache.Add(resolvedGenericParam);
                    }
                }
            }

            // The type's own definition is always promoted after its generic arguments.
            ForceTypeAsPublic(typeDef);
            ForceTypeMembersAsPublic(typeDef);

            _promotedTypeCache.Add(type);
        }

        /// <summary>
        /// Walks outward through declaring types: nested types become NestedPublic and the
        /// outermost type becomes Public. For a private Outer.Inner, both end up public. A null
        /// definition stops the walk.
        /// </summary>
        private static void ForceTypeAsPublicRecurse(TypeDefinition typeDef)
        {
            if (typeDef == null)
            {
                return;
            }

            if (typeDef.IsNested)
            {
                if (!typeDef.IsNestedPublic)
                {
                    typeDef.IsNestedPublic = true;
                }
                ForceTypeAsPublicRecurse(typeDef.DeclaringType);
            }
            else
            {
                if (!typeDef.IsPublic)
                {
                    typeDef.IsPublic = true;
                }
                return;
            }
        }

        private static void ForceTypeAsPublic(TypeDefinition typeDef)
        {
            ForceTypeAsPublicRecurse(typeDef);
        }

        /// <summary>
        /// Makes every instance field public, descending into fields whose type is a non-enum
        /// struct. Static fields are skipped. Field types whose MetadataType is not ValueType, such
        /// as generic instances, are not descended into.
        /// </summary>
        private static void ForceTypeMembersAsPublicRecurse(TypeDefinition typeDef)
        {
            if (typeDef == null)
            {
                return;
            }

            foreach (var field in typeDef.Fields)
            {
                if (field.IsStatic)
                {
                    continue;
                }

                if (!field.IsPublic)
                {
                    field.IsPublic = true;
                }

                // If this is a nested ValueType we need to check if it's a struct
                if (!field.FieldType.IsPrimitive && !field.FieldType.IsGenericParameter && field.FieldType.MetadataType == MetadataType.ValueType)
                {
                    var fieldTypeDef = field.FieldType.Resolve();

                    // This can happen for primitives sometimes
                    if (fieldTypeDef == null)
                    {
                        continue;
                    }

                    // Handle nested structs
                    if (!fieldTypeDef.IsEnum && field.FieldType.IsValueType)
                    {
                        ForceTypeMembersAsPublicRecurse(fieldTypeDef);
                    }
                }
            }
        }

        private static void ForceTypeMembersAsPublic(TypeDefinition typeDef)
        {
            ForceTypeMembersAsPublicRecurse(typeDef);
        }

        // Imports the type into the module, rebuilding generic instances argument by argument
        internal static TypeReference CreateImportedType(ModuleDefinition module, TypeReference type)
        {
            var typeResolver = TypeResolver.For(type);
            var isGenericParameter = type.IsGenericParameter;
            var isByReference = type.IsByReference;

            if (isByReference)
            {
                // By-ref is stripped first so the element type can be rebuilt; it is reapplied
                // after the generic handling.
                type = typeResolver.Resolve(((TypeSpecification) type).ElementType);
                isGenericParameter = type.IsGenericParameter;
            }

            if (type.IsGenericInstance)
            {
                var imported = new GenericInstanceType(module.ImportReference(type.Resolve()));
                var gp = type as GenericInstanceType;
                foreach (var parameter in gp.GenericParameters)
                    imported.GenericParameters.Add(new GenericParameter(parameter.Name, imported));
                foreach (var argument in gp.GenericArguments)
                    imported.GenericArguments.Add(argument.IsGenericParameter ? argument : CreateImportedType(module, typeResolver.Resolve(argument)));

                type = imported;
            }

            if (isByReference)
                type = type.MakeByReferenceType();

            return isGenericParameter ? type : module.ImportReference(type);
        }

        /// <summary>
        /// Rebuilds a field reference whose declaring type and field type are both imported, so
        /// ldflda operands on generic declaring types carry concrete arguments in the target
        /// module.
        /// </summary>
        internal static FieldReference CreateImportedType(ModuleDefinition module, FieldReference fieldRef)
        {
            var declaringType = CreateImportedType(module, fieldRef.DeclaringType);
            var fieldType = CreateImportedType(module, fieldRef.FieldType);
            var importedField = new FieldReference(fieldRef.Name, fieldType, declaringType);
            return module.ImportReference(importedField);
        }
    }
}
