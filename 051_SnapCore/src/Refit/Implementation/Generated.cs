/*
 * Gives eight HTTP API interfaces each a concrete class, nested in one static container, that
 * turns every interface call into a Refit request. Each nested class keeps the HttpClient and
 * IRequestBuilder passed to its constructor, and each method does three steps. It packs its
 * arguments into an object array in parameter order. It asks the builder for a request function by
 * operation name plus a static array of parameter types. It then invokes that function with the
 * client and the arguments and awaits the task it returns. Every operation is written twice, as a
 * public method and as an explicit interface implementation, and each copy has its own type array
 * with the same contents. No method here inspects arguments, retries or catches exceptions, and
 * the directives around the file compile it with nullable analysis off and warnings silenced.
 */
#nullable disable

#pragma warning disable
namespace Refit.Implementation
{
    /// <summary>
    /// Refit finds each nested class here by a name made from the interface's namespace with the
    /// dots removed, followed by the interface name. For example, Snap.Core.Common plus
    /// IQuadaDorApi gives SnapCoreCommonIQuadaDorApi. If an interface is renamed or moved to
    /// another namespace, Refit looks for a different name, so the class name must change with it.
    /// This container is static and holds no state; all state lives in the nested instances.
    /// Refit 16 looks for the container as Generated followed by the assembly name, dots made
    /// underscores.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::Snap.CoreRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    static class GeneratedSnap_Core
    {
        /// <summary>
        /// Implements IAtlasSnapRemoteLibraryApi, whose four operations take only a
        /// CancellationToken, so every type array in this class holds exactly that one type.
        /// Because all the arrays are alike, the operation-name string is the only value that tells
        /// the builder which interface method to read. The compiler does not check that literal
        /// against the interface, so it must match the interface method's name exactly. The
        /// attributes keep the class out of code-coverage reports, make the debugger step over it
        /// and hide it from editor completion.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Snap.CoreRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SnapCoreAtlasServicesIAtlasSnapRemoteLibraryApi : global::Snap.Core.Atlas.Services.IAtlasSnapRemoteLibraryApi
        {
            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// The builder turns a method name and an argument array into an HTTP call. It is
            /// readonly, so the builder an instance is constructed with is the one every call on
            /// that instance uses, and this class writes no other state after construction.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public SnapCoreAtlasServicesIAtlasSnapRemoteLibraryApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                // Both references are stored as given, with no null check. A null builder is not
                // caught here and would only fail when the first method calls it. The client is
                // handed on untouched to every request function this instance invokes.
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task IntegrateUserAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // The token is the sole argument. Being a struct, it is boxed into the object
                // array at index 0, which lines up with position 0 of the type array below. The
                // builder receives the token in the same array as any other parameter, and what it
                // does with it is decided there, not here.
                var ______arguments = new object[] { cancellationToken };
                // The name and the type array together identify the interface method whose
                // attributes describe this request. The builder is asked again on every call, and
                // this method keeps nothing it returns, so there is no per-instance cache to reset
                // or invalidate.
                var ______func = requestBuilder.BuildRestResultFuncForMethod("IntegrateUserAsync", ______typeParameters);
                // The function's result is typed object. It is cast to a plain Task because this
                // operation yields no value, and the cast throws InvalidCastException before any
                // await if the object is of another type. ConfigureAwait(false) lets the method
                // finish without returning to the caller's synchronization context. A faulted or
                // cancelled task rethrows through this await unchanged, since nothing here
                // catches.
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// This array is declared after the method that reads it. That causes no problem,
            /// because static field initializers run before any static field of the type is read.
            /// Its one entry must stay in step with the parameter list: adding a parameter means
            /// adding its type here at the same position as in the argument array.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ContentCopyStatus> GetContentCopyStatusAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // Builds the same one-slot array as IntegrateUserAsync. The token at index 0
                // matches the single CancellationToken in ______typeParameters0.
                var ______arguments = new object[] { cancellationToken };
                // ______typeParameters0 has the same contents as ______typeParameters but is a
                // separate array object. Each method reads only its own array, so editing one
                // array changes only the lookup of the method that owns it.
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetContentCopyStatusAsync", ______typeParameters0);
                // The awaited ContentCopyStatus is returned exactly as the task produced it. This
                // method adds no null check and no default, so whatever the request function
                // yields, null included, reaches the caller.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ContentCopyStatus>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryActivityDescriptor>> GetActivitiesAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // Only the operation name and the result type distinguish this method from its
                // neighbours. The argument array and the type array have the same one-slot shape,
                // so the string literal below is what routes the call.
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetActivitiesAsync", ______typeParameters1);
                // The cast names List<AtlasLibraryActivityDescriptor>, a concrete mutable list, so
                // the caller receives a list it can change. This class keeps no reference to the
                // list after returning it.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryActivityDescriptor>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryFolderDescriptor>> GetFoldersAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetFoldersAsync", ______typeParameters2);
                // The cast checks the exact runtime type of the task. Task<T> is a class and is
                // not convertible between different T, so the list type and element type written
                // here must equal the interface's declared return type, or the call throws
                // InvalidCastException.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryFolderDescriptor>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryActivitySetDescriptor>> GetActivitySetsAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // As in the three methods above, the token is the only value sent, at index 0.
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetActivitySetsAsync", ______typeParameters3);
                // Returns a List<AtlasLibraryActivitySetDescriptor>. The builder is asked for
                // "GetActivitySetsAsync" each time, and two calls in a row produce two independent
                // requests and results.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryActivitySetDescriptor>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// This explicit implementation of IntegrateUserAsync is what interface callers reach.
            /// The class is private to the container, so outside code can only get here through the
            /// interface, and an interface call binds to this copy rather than to the public method
            /// with the same signature. It repeats the same three steps with its own array,
            /// ______typeParameters4.
            /// </summary>
            async global::System.Threading.Tasks.Task global::Snap.Core.Atlas.Services.IAtlasSnapRemoteLibraryApi.IntegrateUserAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("IntegrateUserAsync", ______typeParameters4);
                // Awaiting the plain Task means success returns nothing, while a failed or
                // cancelled request rethrows here to the interface caller.
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// Same contents as ______typeParameters. Both arrays describe the same interface
            /// method, so if that method's parameters change, both arrays have to change together.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ContentCopyStatus> global::Snap.Core.Atlas.Services.IAtlasSnapRemoteLibraryApi.GetContentCopyStatusAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // The interface path for GetContentCopyStatusAsync packs the token alone at index
                // 0, as the public copy does.
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetContentCopyStatusAsync", ______typeParameters5);
                // This copy and the public one are independent code paths. An edit made to one of
                // them, such as a changed name literal or cast, does not carry over to the other.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ContentCopyStatus>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryActivityDescriptor>> global::Snap.Core.Atlas.Services.IAtlasSnapRemoteLibraryApi.GetActivitiesAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // Interface callers of GetActivitiesAsync land here, sending only the token.
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetActivitiesAsync", ______typeParameters6);
                // The cast type must equal the one in the public copy and in the interface. A
                // mismatch between the two copies would make only one of the two call paths throw,
                // which is easy to miss when testing through only one of them.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryActivityDescriptor>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryFolderDescriptor>> global::Snap.Core.Atlas.Services.IAtlasSnapRemoteLibraryApi.GetFoldersAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // The explicit GetFoldersAsync sends the token alone and reads
                // ______typeParameters7.
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetFoldersAsync", ______typeParameters7);
                // Returns the awaited folder list unchanged. An empty list from the function stays
                // empty; nothing here turns it into null or back.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryFolderDescriptor>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters7 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryActivitySetDescriptor>> global::Snap.Core.Atlas.Services.IAtlasSnapRemoteLibraryApi.GetActivitySetsAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // The last of this class's explicit methods; its token goes into index 0 like
                // every other method in the class.
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetActivitySetsAsync", ______typeParameters8);
                // Hands back the activity-set list as produced. The await rethrows any failure, so
                // callers see the same exceptions whether they go through this copy or the public
                // one.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::Snap.Core.Atlas.Models.Internal.AtlasLibraryActivitySetDescriptor>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters8 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
        }

        /// <summary>
        /// Implements IAtlasBmoRemoteLibraryApi. Each of its three operations takes a long
        /// identifier followed by a token, so every type array here is {long, CancellationToken}:
        /// the identifier must sit at index 0 and the token at index 1 in every argument array. One
        /// operation returns no value and the other two return a single object each. It carries the
        /// same coverage, debugger and editor attributes as the other nested classes.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Snap.CoreRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SnapCoreAtlasServicesIAtlasBmoRemoteLibraryApi : global::Snap.Core.Atlas.Services.IAtlasBmoRemoteLibraryApi
        {
            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// Readonly and assigned once in the constructor; each of the six methods below goes
            /// through this one builder.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public SnapCoreAtlasServicesIAtlasBmoRemoteLibraryApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                // Stored as passed, without checks. The same HttpClient instance is then given to
                // every request function this object invokes.
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task ConvertActivityAsync(long activityId, global::System.Threading.CancellationToken cancellationToken)
            {
                // activityId is boxed as a System.Int64. For activityId 42 the array is {
                // (long)42, cancellationToken }, two slots matching the two types below.
                var ______arguments = new object[] { activityId, cancellationToken };
                // "ConvertActivityAsync" together with {long, CancellationToken} selects the
                // interface method. Both must match the interface, name spelled exactly and types
                // in the same order.
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ConvertActivityAsync", ______typeParameters);
                // No result is expected, so the function's object is cast to a plain Task and
                // awaited. Completion means the request finished without an exception reaching
                // this await.
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// typeof(long) must equal the declared parameter type. The compiler does not compare
            /// this array with the method's signature, so a mismatch would only show at run time.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(long), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ActivityConversionStatus> GetActivityConversionStatusAsync(long activityId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same layout as ConvertActivityAsync: identifier at index 0, token at index 1.
                var ______arguments = new object[] { activityId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetActivityConversionStatusAsync", ______typeParameters0);
                // Returns the ActivityConversionStatus from the awaited task as is. Each call
                // makes a fresh request, and this class remembers no earlier status.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ActivityConversionStatus>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(long), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ActivitySetActivityList> GetActivitySetActivitiesAsync(long activitySetId, global::System.Threading.CancellationToken cancellationToken)
            {
                // activitySetId takes index 0. Its type array is {long, CancellationToken} as for
                // the activity methods, so only the name literal below separates this lookup from
                // theirs.
                var ______arguments = new object[] { activitySetId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetActivitySetActivitiesAsync", ______typeParameters1);
                // The cast is to Task<ActivitySetActivityList>, a single object rather than a list
                // type. It must equal the interface return type exactly.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ActivitySetActivityList>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(long), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// The explicit ConvertActivityAsync receives every call made through
            /// IAtlasBmoRemoteLibraryApi, because the public copy is not reachable from outside the
            /// private class. It uses ______typeParameters2.
            /// </summary>
            async global::System.Threading.Tasks.Task global::Snap.Core.Atlas.Services.IAtlasBmoRemoteLibraryApi.ConvertActivityAsync(long activityId, global::System.Threading.CancellationToken cancellationToken)
            {
                // For activityId 7 this builds { (long)7, cancellationToken }. Order matters
                // because index 0 is read as the long and index 1 as the token.
                var ______arguments = new object[] { activityId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ConvertActivityAsync", ______typeParameters2);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// Duplicates ______typeParameters. Both arrays must be kept equal, because they look
            /// up the same interface method.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(long), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ActivityConversionStatus> global::Snap.Core.Atlas.Services.IAtlasBmoRemoteLibraryApi.GetActivityConversionStatusAsync(long activityId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Interface calls of GetActivityConversionStatusAsync come here and pack the
                // identifier and the token in the same two slots.
                var ______arguments = new object[] { activityId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetActivityConversionStatusAsync", ______typeParameters3);
                // Any exception thrown while building or sending the request propagates out of
                // this await unchanged.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ActivityConversionStatus>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(long), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ActivitySetActivityList> global::Snap.Core.Atlas.Services.IAtlasBmoRemoteLibraryApi.GetActivitySetActivitiesAsync(long activitySetId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Packs activitySetId at index 0 and the token at index 1, matching
                // ______typeParameters4.
                var ______arguments = new object[] { activitySetId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetActivitySetActivitiesAsync", ______typeParameters4);
                // Returns the awaited ActivitySetActivityList unchanged to the interface caller.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Atlas.Services.ActivitySetActivityList>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(long), typeof(global::System.Threading.CancellationToken) };
        }

        /// <summary>
        /// Implements IQuadaDorApi, the largest client here. Each operation appears twice, once as
        /// a public method and once as an explicit interface implementation. Each has its own type
        /// array, numbered from ______typeParameters up to ______typeParameters56. Every suffix
        /// belongs to exactly one method, so a new method needs an unused suffix rather than a
        /// reused one.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Snap.CoreRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SnapCoreCommonIQuadaDorApi : global::Snap.Core.Common.IQuadaDorApi
        {
            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// Shared by all fifty-eight methods of this class. None of them modifies it, so
            /// concurrent calls on one instance touch only this reference and the static arrays,
            /// which nothing writes after initialization.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public SnapCoreCommonIQuadaDorApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                // Stored without validation. The client passed here is the one every request of
                // this instance is sent with, so its base address and handlers apply to all of
                // them.
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorUser> GetUser(string usernameOrEmail, global::System.Threading.CancellationToken cancellationToken)
            {
                // Packs the lookup string and the token. For usernameOrEmail "user1" the array is
                // { "user1", cancellationToken }, matching {string, CancellationToken}. A null or
                // empty string is stored as is, since nothing here checks it.
                var ______arguments = new object[] { usernameOrEmail, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetUser", ______typeParameters);
                // The result is cast to Task<QuadaDorUser> and returned unchanged.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorUser>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// This is the first array of the class. Every array entry is the declared parameter
            /// type, in declaration order.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Common.UserLoginInfo> UserLoginAsync(global::System.Collections.Generic.Dictionary<string, object> data, global::System.Threading.CancellationToken cancellationToken)
            {
                // The array holds the same dictionary reference the caller passed; this method
                // makes no copy of it.
                var ______arguments = new object[] { data, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UserLoginAsync", ______typeParameters0);
                // Returns the UserLoginInfo produced by the request function. No field of it is
                // checked or stored here.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.UserLoginInfo>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.Collections.Generic.Dictionary<string, object>), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task CreateUserAccountAsync(global::System.Collections.Generic.Dictionary<string, object> data, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same {Dictionary<string, object>, CancellationToken} shape as UserLoginAsync, so
                // the name literal is all that separates the two lookups.
                var ______arguments = new object[] { data, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateUserAccountAsync", ______typeParameters1);
                // Awaited as a plain Task. A completed call returns nothing, and failures surface
                // as exceptions from this await.
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(global::System.Collections.Generic.Dictionary<string, object>), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task ResetPasswordAsync(global::System.Collections.Generic.Dictionary<string, object> data, global::System.Threading.CancellationToken cancellationToken)
            {
                // ResetPasswordAsync takes the same two argument types as the two methods above
                // it, packed in the same order.
                var ______arguments = new object[] { data, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ResetPasswordAsync", ______typeParameters2);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(global::System.Collections.Generic.Dictionary<string, object>), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableSymbolSetInfo>> GetSymbolSetsAsync(string product, string deviceType, global::System.Threading.CancellationToken cancellationToken)
            {
                // Three slots: product at index 0, deviceType at index 1, token at index 2. Both
                // strings share one type, so swapping product and deviceType here would still
                // match the type array and would not be detected.
                var ______arguments = new object[] { product, deviceType, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSymbolSetsAsync", ______typeParameters3);
                // The cast names IReadOnlyList<DownloadableSymbolSetInfo>. That type must equal
                // the interface return type, because a Task of a different list type fails the
                // cast.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableSymbolSetInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableSymbolSetDataInfo>> GetSymbolSetDataAsync(string product, global::System.Threading.CancellationToken cancellationToken)
            {
                // Only product and the token are sent, giving a two-slot array.
                var ______arguments = new object[] { product, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSymbolSetDataAsync", ______typeParameters4);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableSymbolSetDataInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableTtsVoiceInfo>> GetVoicesAsync(string product, string deviceType, string version, bool released, global::System.Threading.CancellationToken cancellationToken)
            {
                // Five slots: three strings at indexes 0 to 2, the boolean released boxed at index
                // 3, and the token at index 4. With released true, index 3 holds a boxed true.
                var ______arguments = new object[] { product, deviceType, version, released, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetVoicesAsync", ______typeParameters5);
                // Returns the voice list as produced. Nothing here filters it by the released
                // flag, which travels only as an argument.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableTtsVoiceInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// The bool entry sits at position 3 to line up with released in the argument array.
            /// Inserting a parameter earlier in the list would shift every later entry in both
            /// arrays.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(bool), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.ApplicationUri>> GetApplicationUrisAsync(string product, string locale, string version, string operatingSystem, global::System.Threading.CancellationToken cancellationToken)
            {
                // Four strings then the token. Since product, locale, version and operatingSystem
                // share one type, only the order of this array links each value to its parameter.
                var ______arguments = new object[] { product, locale, version, operatingSystem, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetApplicationUrisAsync", ______typeParameters6);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.ApplicationUri>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// Five entries, four strings and the token. This array cannot tell a reordered
            /// argument list apart from the correct one.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.StudentCenterActivity>> GetStudentCenterActivitiesAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // Takes no inputs apart from the token, so the whole array is { cancellationToken
                // }.
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetStudentCenterActivitiesAsync", ______typeParameters7);
                // Returns the read-only activity list untouched.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.StudentCenterActivity>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters7 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<string> DecryptAppleReceiptAsync(string receiptData, global::System.Threading.CancellationToken cancellationToken)
            {
                // receiptData is stored at index 0 unchanged. This method does not parse, trim or
                // check it.
                var ______arguments = new object[] { receiptData, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DecryptAppleReceiptAsync", ______typeParameters8);
                // The result type is string, so the task is cast to Task<string>. Whatever string
                // the function yields, empty or null included, is returned as is.
                return await ((global::System.Threading.Tasks.Task<string>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters8 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task UpdatePurchasesAsync(string product, global::Snap.Core.Common.StorePurchases requests, global::System.Threading.CancellationToken cancellationToken)
            {
                // Three slots: the product string, the StorePurchases object and the token. The
                // object is placed by reference, not copied.
                var ______arguments = new object[] { product, requests, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UpdatePurchasesAsync", ______typeParameters9);
                // Completes with no value; the caller learns only whether the request finished or
                // threw.
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters9 = new global::System.Type[] { typeof(string), typeof(global::Snap.Core.Common.StorePurchases), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorStoreProductRequestResult> QuadaDorStoreRequestProducts(global::Snap.Core.Common.QuadaDorStoreRequestBody requestBody, global::System.Threading.CancellationToken cancellationToken)
            {
                // requestBody fills index 0 and the token index 1, matching
                // {QuadaDorStoreRequestBody, CancellationToken}.
                var ______arguments = new object[] { requestBody, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("QuadaDorStoreRequestProducts", ______typeParameters10);
                // Returns the QuadaDorStoreProductRequestResult from the awaited task without
                // inspecting it.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorStoreProductRequestResult>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters10 = new global::System.Type[] { typeof(global::Snap.Core.Common.QuadaDorStoreRequestBody), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<string> SetProductsPurchasedAndUpdateAttachmentAsync(global::Snap.Core.Common.QuadaDorStoreMigratedProductInfo migratedProductInfo, global::System.Threading.CancellationToken cancellationToken)
            {
                // migratedProductInfo is the only non-token argument and is stored by reference.
                var ______arguments = new object[] { migratedProductInfo, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetProductsPurchasedAndUpdateAttachmentAsync", ______typeParameters11);
                // The operation returns a string, which is passed back unchanged.
                return await ((global::System.Threading.Tasks.Task<string>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters11 = new global::System.Type[] { typeof(global::Snap.Core.Common.QuadaDorStoreMigratedProductInfo), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>> GetPageSetsAsync(string product, global::System.Threading.CancellationToken cancellationToken)
            {
                // GetPageSetsAsync, GetPackagesAsync and GetUserBackupsAsync all take {string,
                // CancellationToken} and return the same list type. Their name literals are the
                // only thing that keeps their requests apart.
                var ______arguments = new object[] { product, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetPageSetsAsync", ______typeParameters12);
                // The cast is to IReadOnlyList<DownloadablePackageInfo>, the same type the next
                // two methods use.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters12 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>> GetPackagesAsync(string product, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same product-and-token pair as GetPageSetsAsync, under the name
                // "GetPackagesAsync".
                var ______arguments = new object[] { product, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetPackagesAsync", ______typeParameters13);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters13 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>> GetUserBackupsAsync(string product, global::System.Threading.CancellationToken cancellationToken)
            {
                // Packs product and the token; the builder decides how product is placed in the
                // request.
                var ______arguments = new object[] { product, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetUserBackupsAsync", ______typeParameters14);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters14 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> DownloadPageSetAsync(string product, string pagesetId, global::System.Threading.CancellationToken cancellationToken)
            {
                // product at index 0, pagesetId at index 1, token at index 2. Both identifiers are
                // strings, so their order is checked by nothing but this line.
                var ______arguments = new object[] { product, pagesetId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DownloadPageSetAsync", ______typeParameters15);
                // The raw HttpResponseMessage is handed back without reading its body.
                // HttpResponseMessage is IDisposable, so the caller that receives it is
                // responsible for disposing it and its content.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters15 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task DeletePageSetAsync(string product, string pagesetId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same three-slot shape as DownloadPageSetAsync, but the result is a plain Task,
                // so nothing comes back on success.
                var ______arguments = new object[] { product, pagesetId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeletePageSetAsync", ______typeParameters16);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters16 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> DownloadUserBackupAsync(string product, int userBackupId, global::System.Threading.CancellationToken cancellationToken)
            {
                // userBackupId is an int and is boxed at index 1. For id 12 the array is {
                // product, (int)12, cancellationToken }, matching {string, int,
                // CancellationToken}.
                var ______arguments = new object[] { product, userBackupId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DownloadUserBackupAsync", ______typeParameters17);
                // Returns the raw response message as is. As with the page-set download, disposing
                // it is up to whoever receives it.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// typeof(int) at position 1 must stay equal to the parameter type. A long id here
            /// would need both this entry and the argument to change together.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters17 = new global::System.Type[] { typeof(string), typeof(int), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Common.ShareRequestResult> CreateShareRequestsAsync(string product, global::Snap.Core.Common.ShareRequestsDescriptor requests, global::System.Threading.CancellationToken cancellationToken)
            {
                // product and the ShareRequestsDescriptor fill indexes 0 and 1, and the descriptor
                // is passed by reference.
                var ______arguments = new object[] { product, requests, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateShareRequestsAsync", ______typeParameters18);
                // Returns the ShareRequestResult produced by the function, unchanged.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.ShareRequestResult>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters18 = new global::System.Type[] { typeof(string), typeof(global::Snap.Core.Common.ShareRequestsDescriptor), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.ShareRequest>> GetShareRequestsAsync(string product, global::System.Threading.CancellationToken cancellationToken)
            {
                // Two slots, product and the token.
                var ______arguments = new object[] { product, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetShareRequestsAsync", ______typeParameters19);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.ShareRequest>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters19 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo> AcceptShareRequestAsync(int pageSetShareRequestId, global::System.Threading.CancellationToken cancellationToken)
            {
                // The int id is boxed at index 0; for id 5 the array is { (int)5,
                // cancellationToken }.
                var ______arguments = new object[] { pageSetShareRequestId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("AcceptShareRequestAsync", ______typeParameters20);
                // This result is a single DownloadablePackageInfo, not a list, so the cast differs
                // from the package-listing methods above.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters20 = new global::System.Type[] { typeof(int), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task DeleteShareRequestAsync(int pageSetShareRequestId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same {int, CancellationToken} shape as AcceptShareRequestAsync. Only the name
                // and the void result differ.
                var ______arguments = new object[] { pageSetShareRequestId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteShareRequestAsync", ______typeParameters21);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters21 = new global::System.Type[] { typeof(int), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<string>> GetShareContactsAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // No inputs except the token.
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetShareContactsAsync", ______typeParameters22);
                // Returns a read-only list of strings as produced.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters22 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.QuadaDorUser>> GetSyncPermissionsAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // documentId is a string and is passed unchanged. The result is a read-only list
                // of QuadaDorUser.
                var ______arguments = new object[] { documentId, cancellationToken };
                // GetSyncPermissionsAsync and GetSyncPageSetOwnerAsync use identical type arrays,
                // so which request is made rests on this name literal alone.
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSyncPermissionsAsync", ______typeParameters23);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.QuadaDorUser>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters23 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorUser> GetSyncPageSetOwnerAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same single string as GetSyncPermissionsAsync. The return type differs, so the
                // cast here must stay Task<QuadaDorUser>.
                var ______arguments = new object[] { documentId, cancellationToken };
                // Must read "GetSyncPageSetOwnerAsync" exactly. A misspelling would still compile.
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSyncPageSetOwnerAsync", ______typeParameters24);
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorUser>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters24 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> DownloadSyncPageSetAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // A single document id plus the token; the result is a raw response rather than
                // parsed data.
                var ______arguments = new object[] { documentId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DownloadSyncPageSetAsync", ______typeParameters25);
                // The response comes back undisposed for the caller to read and then dispose.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters25 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task RemoveSyncPermissions(string documentId, string userNameOrEmail, global::System.Threading.CancellationToken cancellationToken)
            {
                // documentId at index 0, userNameOrEmail at index 1, token at index 2. The two
                // strings can only be told apart by position.
                var ______arguments = new object[] { documentId, userNameOrEmail, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("RemoveSyncPermissions", ______typeParameters26);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters26 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorWebImageSearchResult> SearchWebImages(string query, int offset, int count, string isoLanguageCode, int apiVersion, global::System.Threading.CancellationToken cancellationToken)
            {
                // Six slots in declaration order. query sits at index 0, offset and count are
                // boxed ints at 1 and 2, isoLanguageCode is at 3, apiVersion is a boxed int at 4
                // and the token is at 5. For offset 20 and count 10, index 1 holds 20 and index 2
                // holds 10. Swapping them would still match the type array.
                var ______arguments = new object[] { query, offset, count, isoLanguageCode, apiVersion, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SearchWebImages", ______typeParameters27);
                // Returns the QuadaDorWebImageSearchResult as produced. Paging values are not
                // checked here, so a zero or negative count is sent as given.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorWebImageSearchResult>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// Three int entries at positions 1, 2 and 4 and two strings at 0 and 3. The array
            /// guards against a change of type, not against two same-typed values trading places.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters27 = new global::System.Type[] { typeof(string), typeof(int), typeof(int), typeof(string), typeof(int), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// Calls through IQuadaDorApi bind to this explicit GetUser, not the public method of
            /// the same signature. From here on the arrays run from ______typeParameters28 to
            /// ______typeParameters56, one per explicit method.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorUser> global::Snap.Core.Common.IQuadaDorApi.GetUser(string usernameOrEmail, global::System.Threading.CancellationToken cancellationToken)
            {
                // A single string at index 0 and the token at index 1. An empty or null string is
                // packed as is, since nothing here checks it.
                var ______arguments = new object[] { usernameOrEmail, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetUser", ______typeParameters28);
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorUser>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters28 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::Snap.Core.Common.UserLoginInfo> global::Snap.Core.Common.IQuadaDorApi.UserLoginAsync(global::System.Collections.Generic.Dictionary<string, object> data, global::System.Threading.CancellationToken cancellationToken)
            {
                // Interface callers of UserLoginAsync reach this copy, which sends the caller's
                // dictionary reference at index 0.
                var ______arguments = new object[] { data, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UserLoginAsync", ______typeParameters29);
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.UserLoginInfo>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters29 = new global::System.Type[] { typeof(global::System.Collections.Generic.Dictionary<string, object>), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.Common.IQuadaDorApi.CreateUserAccountAsync(global::System.Collections.Generic.Dictionary<string, object> data, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same dictionary-and-token pair as the login call, under a different name
                // literal.
                var ______arguments = new object[] { data, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateUserAccountAsync", ______typeParameters30);
                // Success yields nothing, and a failed request throws out of this await.
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters30 = new global::System.Type[] { typeof(global::System.Collections.Generic.Dictionary<string, object>), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.Common.IQuadaDorApi.ResetPasswordAsync(global::System.Collections.Generic.Dictionary<string, object> data, global::System.Threading.CancellationToken cancellationToken)
            {
                // ResetPasswordAsync on the interface path reads ______typeParameters31, which
                // holds the same types as ______typeParameters2.
                var ______arguments = new object[] { data, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ResetPasswordAsync", ______typeParameters31);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters31 = new global::System.Type[] { typeof(global::System.Collections.Generic.Dictionary<string, object>), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableSymbolSetInfo>> global::Snap.Core.Common.IQuadaDorApi.GetSymbolSetsAsync(string product, string deviceType, global::System.Threading.CancellationToken cancellationToken)
            {
                // product at 0, deviceType at 1, token at 2. This order must match both the
                // interface signature and ______typeParameters32.
                var ______arguments = new object[] { product, deviceType, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSymbolSetsAsync", ______typeParameters32);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableSymbolSetInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters32 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableSymbolSetDataInfo>> global::Snap.Core.Common.IQuadaDorApi.GetSymbolSetDataAsync(string product, global::System.Threading.CancellationToken cancellationToken)
            {
                // Two slots; the symbol-set data list comes back as a read-only list.
                var ______arguments = new object[] { product, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSymbolSetDataAsync", ______typeParameters33);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableSymbolSetDataInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters33 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableTtsVoiceInfo>> global::Snap.Core.Common.IQuadaDorApi.GetVoicesAsync(string product, string deviceType, string version, bool released, global::System.Threading.CancellationToken cancellationToken)
            {
                // The bool released is boxed at index 3, as in the public copy, and the arrays of
                // both copies must list bool in the same place.
                var ______arguments = new object[] { product, deviceType, version, released, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetVoicesAsync", ______typeParameters34);
                // The cast type equals the public copy's. If either copy differs from the
                // interface return type, only that path fails at run time.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Services.Impl.DownloadableTtsVoiceInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters34 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(bool), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.ApplicationUri>> global::Snap.Core.Common.IQuadaDorApi.GetApplicationUrisAsync(string product, string locale, string version, string operatingSystem, global::System.Threading.CancellationToken cancellationToken)
            {
                // Four strings then the token, packed in declaration order for
                // ______typeParameters35.
                var ______arguments = new object[] { product, locale, version, operatingSystem, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetApplicationUrisAsync", ______typeParameters35);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.ApplicationUri>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters35 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.StudentCenterActivity>> global::Snap.Core.Common.IQuadaDorApi.GetStudentCenterActivitiesAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // Sends only the token.
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetStudentCenterActivitiesAsync", ______typeParameters36);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.StudentCenterActivity>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters36 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<string> global::Snap.Core.Common.IQuadaDorApi.DecryptAppleReceiptAsync(string receiptData, global::System.Threading.CancellationToken cancellationToken)
            {
                // receiptData is packed unchanged at index 0, exactly as in the public copy.
                var ______arguments = new object[] { receiptData, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DecryptAppleReceiptAsync", ______typeParameters37);
                return await ((global::System.Threading.Tasks.Task<string>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters37 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.Common.IQuadaDorApi.UpdatePurchasesAsync(string product, global::Snap.Core.Common.StorePurchases requests, global::System.Threading.CancellationToken cancellationToken)
            {
                // The StorePurchases object is placed by reference at index 1, between the product
                // string and the token.
                var ______arguments = new object[] { product, requests, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UpdatePurchasesAsync", ______typeParameters38);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters38 = new global::System.Type[] { typeof(string), typeof(global::Snap.Core.Common.StorePurchases), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorStoreProductRequestResult> global::Snap.Core.Common.IQuadaDorApi.QuadaDorStoreRequestProducts(global::Snap.Core.Common.QuadaDorStoreRequestBody requestBody, global::System.Threading.CancellationToken cancellationToken)
            {
                // requestBody at index 0 and the token at index 1.
                var ______arguments = new object[] { requestBody, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("QuadaDorStoreRequestProducts", ______typeParameters39);
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorStoreProductRequestResult>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters39 = new global::System.Type[] { typeof(global::Snap.Core.Common.QuadaDorStoreRequestBody), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<string> global::Snap.Core.Common.IQuadaDorApi.SetProductsPurchasedAndUpdateAttachmentAsync(global::Snap.Core.Common.QuadaDorStoreMigratedProductInfo migratedProductInfo, global::System.Threading.CancellationToken cancellationToken)
            {
                // Passes the migrated product info by reference and returns the string result of
                // the call.
                var ______arguments = new object[] { migratedProductInfo, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SetProductsPurchasedAndUpdateAttachmentAsync", ______typeParameters40);
                return await ((global::System.Threading.Tasks.Task<string>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters40 = new global::System.Type[] { typeof(global::Snap.Core.Common.QuadaDorStoreMigratedProductInfo), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>> global::Snap.Core.Common.IQuadaDorApi.GetPageSetsAsync(string product, global::System.Threading.CancellationToken cancellationToken)
            {
                // One of three explicit methods with identical inputs and outputs. Only
                // "GetPageSetsAsync" here distinguishes the request.
                var ______arguments = new object[] { product, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetPageSetsAsync", ______typeParameters41);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters41 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>> global::Snap.Core.Common.IQuadaDorApi.GetPackagesAsync(string product, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same inputs as the page-set listing, under "GetPackagesAsync".
                var ______arguments = new object[] { product, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetPackagesAsync", ______typeParameters42);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters42 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>> global::Snap.Core.Common.IQuadaDorApi.GetUserBackupsAsync(string product, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same inputs again, under "GetUserBackupsAsync".
                var ______arguments = new object[] { product, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetUserBackupsAsync", ______typeParameters43);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.DownloadablePackageInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters43 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> global::Snap.Core.Common.IQuadaDorApi.DownloadPageSetAsync(string product, string pagesetId, global::System.Threading.CancellationToken cancellationToken)
            {
                // product, pagesetId and the token in three slots. The returned response is not
                // disposed here.
                var ______arguments = new object[] { product, pagesetId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DownloadPageSetAsync", ______typeParameters44);
                // The interface caller receives the raw HttpResponseMessage and becomes
                // responsible for disposing it.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters44 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.Common.IQuadaDorApi.DeletePageSetAsync(string product, string pagesetId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Deletes by the same two strings the download takes, with no result.
                var ______arguments = new object[] { product, pagesetId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeletePageSetAsync", ______typeParameters45);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters45 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> global::Snap.Core.Common.IQuadaDorApi.DownloadUserBackupAsync(string product, int userBackupId, global::System.Threading.CancellationToken cancellationToken)
            {
                // userBackupId is boxed as an int at index 1, matching typeof(int) in
                // ______typeParameters46.
                var ______arguments = new object[] { product, userBackupId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DownloadUserBackupAsync", ______typeParameters46);
                // Returns the raw backup response as produced, for the caller to read and dispose.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters46 = new global::System.Type[] { typeof(string), typeof(int), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::Snap.Core.Common.ShareRequestResult> global::Snap.Core.Common.IQuadaDorApi.CreateShareRequestsAsync(string product, global::Snap.Core.Common.ShareRequestsDescriptor requests, global::System.Threading.CancellationToken cancellationToken)
            {
                // product and the descriptor reference fill the first two slots.
                var ______arguments = new object[] { product, requests, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CreateShareRequestsAsync", ______typeParameters47);
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.ShareRequestResult>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters47 = new global::System.Type[] { typeof(string), typeof(global::Snap.Core.Common.ShareRequestsDescriptor), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.ShareRequest>> global::Snap.Core.Common.IQuadaDorApi.GetShareRequestsAsync(string product, global::System.Threading.CancellationToken cancellationToken)
            {
                // Two slots, product and the token.
                var ______arguments = new object[] { product, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetShareRequestsAsync", ______typeParameters48);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.ShareRequest>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters48 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo> global::Snap.Core.Common.IQuadaDorApi.AcceptShareRequestAsync(int pageSetShareRequestId, global::System.Threading.CancellationToken cancellationToken)
            {
                // For share request id 9 the array is { (int)9, cancellationToken }.
                var ______arguments = new object[] { pageSetShareRequestId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("AcceptShareRequestAsync", ______typeParameters49);
                // The result is a single package info, returned as is.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters49 = new global::System.Type[] { typeof(int), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.Common.IQuadaDorApi.DeleteShareRequestAsync(int pageSetShareRequestId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same id-and-token array as the accept call; only the name and the missing result
                // differ.
                var ______arguments = new object[] { pageSetShareRequestId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteShareRequestAsync", ______typeParameters50);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters50 = new global::System.Type[] { typeof(int), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<string>> global::Snap.Core.Common.IQuadaDorApi.GetShareContactsAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // Token only; the result is a read-only list of strings.
                var ______arguments = new object[] { cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetShareContactsAsync", ______typeParameters51);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<string>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters51 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.QuadaDorUser>> global::Snap.Core.Common.IQuadaDorApi.GetSyncPermissionsAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // A document id at index 0, matching {string, CancellationToken}.
                var ______arguments = new object[] { documentId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSyncPermissionsAsync", ______typeParameters52);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.Common.QuadaDorUser>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters52 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorUser> global::Snap.Core.Common.IQuadaDorApi.GetSyncPageSetOwnerAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same inputs as the permission lookup, told apart only by this name literal.
                var ______arguments = new object[] { documentId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetSyncPageSetOwnerAsync", ______typeParameters53);
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorUser>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters53 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> global::Snap.Core.Common.IQuadaDorApi.DownloadSyncPageSetAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // The sync page-set download hands back an undisposed response for the caller to
                // dispose.
                var ______arguments = new object[] { documentId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DownloadSyncPageSetAsync", ______typeParameters54);
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters54 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.Common.IQuadaDorApi.RemoveSyncPermissions(string documentId, string userNameOrEmail, global::System.Threading.CancellationToken cancellationToken)
            {
                // Two strings in declaration order, document id first, then the user name or
                // email.
                var ______arguments = new object[] { documentId, userNameOrEmail, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("RemoveSyncPermissions", ______typeParameters55);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters55 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorWebImageSearchResult> global::Snap.Core.Common.IQuadaDorApi.SearchWebImages(string query, int offset, int count, string isoLanguageCode, int apiVersion, global::System.Threading.CancellationToken cancellationToken)
            {
                // The six-slot array mirrors the public copy. Ints are boxed at indexes 1, 2 and
                // 4, and the token is last at index 5.
                var ______arguments = new object[] { query, offset, count, isoLanguageCode, apiVersion, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("SearchWebImages", ______typeParameters56);
                // Returns the search result unchanged. Invalid paging values are sent as given,
                // because nothing here checks them.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.QuadaDorWebImageSearchResult>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// This is the class's last array. An added operation needs two new arrays, one for
            /// each of its copies.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters56 = new global::System.Type[] { typeof(string), typeof(int), typeof(int), typeof(string), typeof(int), typeof(global::System.Threading.CancellationToken) };
        }

        /// <summary>
        /// Implements IQuadaDorUploadApi. Its methods carry StreamPart values whose streams are
        /// read while the request is being sent. A stream passed in must therefore stay open and
        /// readable until the returned task completes.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Snap.CoreRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SnapCoreCommonIQuadaDorUploadApi : global::Snap.Core.Common.IQuadaDorUploadApi
        {
            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// Shared by the eight upload methods; readonly after construction.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public SnapCoreCommonIQuadaDorUploadApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                // Stored without checks. Large uploads travel over this client, so any timeout
                // configured on it applies to them too.
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo> UploadPageSetAsync(string product, string title, string description, global::Refit.StreamPart streamPart, global::System.Threading.CancellationToken cancellationToken)
            {
                // product, title and description at indexes 0 to 2, the StreamPart at 3 and the
                // token at 4. The StreamPart is placed by reference; this method neither reads nor
                // disposes its stream.
                var ______arguments = new object[] { product, title, description, streamPart, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UploadPageSetAsync", ______typeParameters);
                // Returns the DownloadablePackageInfo for the upload as produced.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// Three strings, then StreamPart, then the token. Only the StreamPart position is
            /// checked by type; the three strings can trade places unnoticed.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo> UploadPackageAsync(string product, string title, string description, global::Refit.StreamPart streamPart, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same five-slot shape as UploadPageSetAsync, under "UploadPackageAsync".
                var ______arguments = new object[] { product, title, description, streamPart, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UploadPackageAsync", ______typeParameters0);
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo> UploadUserBackupAsync(string product, string title, global::Refit.StreamPart streamPart, global::System.Threading.CancellationToken cancellationToken)
            {
                // Four slots with no description: product at 0, title at 1, the StreamPart at 2
                // and the token at 3.
                var ______arguments = new object[] { product, title, streamPart, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UploadUserBackupAsync", ______typeParameters1);
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task UploadFeedbackAsync(string emailAddress, string appName, string appVersion, string appType, string deviceType, string deviceModel, string operatingSystem, string operatingSystemVersion, string operatingSystemLanguage, string snapEditingLanguage, string currentContentIdentifier, string pageSetSchemaVersion, string feedbackText, global::Refit.StreamPart logStream1, global::Refit.StreamPart logStream2, global::Refit.StreamPart logStream3, global::System.Threading.CancellationToken cancellationToken)
            {
                // Seventeen slots. The thirteen strings fill indexes 0 to 12 in declaration order,
                // the three log StreamParts fill 13 to 15 and the token sits at 16. A null log
                // stream is still placed in its slot, since nothing here removes or checks it.
                var ______arguments = new object[] { emailAddress, appName, appVersion, appType, deviceType, deviceModel, operatingSystem, operatingSystemVersion, operatingSystemLanguage, snapEditingLanguage, currentContentIdentifier, pageSetSchemaVersion, feedbackText, logStream1, logStream2, logStream3, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UploadFeedbackAsync", ______typeParameters2);
                // Completes with no value once the feedback request finishes, and throws if it
                // fails.
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// Seventeen entries that must match the seventeen argument slots one for one: thirteen
            /// strings, three StreamParts, one token. Adding a field to the feedback call means
            /// inserting its type here at the same index as in the argument array.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(global::Refit.StreamPart), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// Calls through IQuadaDorUploadApi resolve to this explicit UploadPageSetAsync. It
            /// uses ______typeParameters3, which repeats the entries of ______typeParameters.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo> global::Snap.Core.Common.IQuadaDorUploadApi.UploadPageSetAsync(string product, string title, string description, global::Refit.StreamPart streamPart, global::System.Threading.CancellationToken cancellationToken)
            {
                // Packs the same five values in the same order as the public copy, for lookup with
                // ______typeParameters3.
                var ______arguments = new object[] { product, title, description, streamPart, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UploadPageSetAsync", ______typeParameters3);
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo> global::Snap.Core.Common.IQuadaDorUploadApi.UploadPackageAsync(string product, string title, string description, global::Refit.StreamPart streamPart, global::System.Threading.CancellationToken cancellationToken)
            {
                // Interface callers of UploadPackageAsync arrive here with the same five
                // arguments.
                var ______arguments = new object[] { product, title, description, streamPart, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UploadPackageAsync", ______typeParameters4);
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo> global::Snap.Core.Common.IQuadaDorUploadApi.UploadUserBackupAsync(string product, string title, global::Refit.StreamPart streamPart, global::System.Threading.CancellationToken cancellationToken)
            {
                // Four slots, with the StreamPart at index 2 between title and the token.
                var ______arguments = new object[] { product, title, streamPart, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UploadUserBackupAsync", ______typeParameters5);
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Common.DownloadablePackageInfo>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.Common.IQuadaDorUploadApi.UploadFeedbackAsync(string emailAddress, string appName, string appVersion, string appType, string deviceType, string deviceModel, string operatingSystem, string operatingSystemVersion, string operatingSystemLanguage, string snapEditingLanguage, string currentContentIdentifier, string pageSetSchemaVersion, string feedbackText, global::Refit.StreamPart logStream1, global::Refit.StreamPart logStream2, global::Refit.StreamPart logStream3, global::System.Threading.CancellationToken cancellationToken)
            {
                // The interface copy of the feedback call builds the same seventeen-slot array,
                // strings first, then streams, then token.
                var ______arguments = new object[] { emailAddress, appName, appVersion, appType, deviceType, deviceModel, operatingSystem, operatingSystemVersion, operatingSystemLanguage, snapEditingLanguage, currentContentIdentifier, pageSetSchemaVersion, feedbackText, logStream1, logStream2, logStream3, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("UploadFeedbackAsync", ______typeParameters6);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// Must list the same seventeen types in the same order as ______typeParameters2, since
            /// both arrays look up the same interface method.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(global::Refit.StreamPart), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };
        }

        /// <summary>
        /// Implements IQuadaDorProductTokenApi. It mixes string, int, dictionary and body types,
        /// so its type lists can catch a change in parameter kind but not a swap between two
        /// strings.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Snap.CoreRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SnapCoreProductManagementIQuadaDorProductTokenApi : global::Snap.Core.ProductManagement.IQuadaDorProductTokenApi
        {
            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// Shared by the eight product-token methods; never reassigned.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public SnapCoreProductManagementIQuadaDorProductTokenApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                // Stored as passed, with no validation.
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.ProductManagement.ProductToken>> GetProductTokensAsync(string product, string serialNumber, global::System.Threading.CancellationToken cancellationToken)
            {
                // product at 0, serialNumber at 1, token at 2. Both are strings, so their order
                // rests only on this line.
                var ______arguments = new object[] { product, serialNumber, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetProductTokensAsync", ______typeParameters);
                // Returns the read-only ProductToken list unchanged.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.ProductManagement.ProductToken>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.ProductManagement.ProductToken>> GetPerpetualProductTokensAsync(string product, string serialNumber, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same inputs and result type as GetProductTokensAsync. The name
                // "GetPerpetualProductTokensAsync" is what makes this a different request.
                var ______arguments = new object[] { product, serialNumber, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetPerpetualProductTokensAsync", ______typeParameters0);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.ProductManagement.ProductToken>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task ClaimProductTokenAsync(string product, int tokenId, global::System.Collections.Generic.Dictionary<string, object> data, global::System.Threading.CancellationToken cancellationToken)
            {
                // Four slots: product, tokenId boxed as an int, the data dictionary by reference,
                // and the token. For tokenId 3 index 1 holds a boxed 3.
                var ______arguments = new object[] { product, tokenId, data, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ClaimProductTokenAsync", ______typeParameters1);
                // Awaited as a plain Task; a successful claim returns nothing.
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// {string, int, Dictionary&lt;string, object&gt;, CancellationToken}. Each entry here
            /// is of a different kind, so a swap between any two of these parameters would break
            /// the match with the interface.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(string), typeof(int), typeof(global::System.Collections.Generic.Dictionary<string, object>), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task AttachDeviceAsync(string product, global::Snap.Core.ProductManagement.QuadaDorProductDeviceAttachBody requestBody, global::System.Threading.CancellationToken cancellationToken)
            {
                // product at 0 and the attach body by reference at 1.
                var ______arguments = new object[] { product, requestBody, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("AttachDeviceAsync", ______typeParameters2);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(string), typeof(global::Snap.Core.ProductManagement.QuadaDorProductDeviceAttachBody), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// The explicit GetProductTokensAsync, reached by every interface caller because the
            /// class is private to the container. It packs product and serialNumber in the same
            /// order as the public copy.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.ProductManagement.ProductToken>> global::Snap.Core.ProductManagement.IQuadaDorProductTokenApi.GetProductTokensAsync(string product, string serialNumber, global::System.Threading.CancellationToken cancellationToken)
            {
                var ______arguments = new object[] { product, serialNumber, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetProductTokensAsync", ______typeParameters3);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.ProductManagement.ProductToken>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.ProductManagement.ProductToken>> global::Snap.Core.ProductManagement.IQuadaDorProductTokenApi.GetPerpetualProductTokensAsync(string product, string serialNumber, global::System.Threading.CancellationToken cancellationToken)
            {
                var ______arguments = new object[] { product, serialNumber, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetPerpetualProductTokensAsync", ______typeParameters4);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::Snap.Core.ProductManagement.ProductToken>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.ProductManagement.IQuadaDorProductTokenApi.ClaimProductTokenAsync(string product, int tokenId, global::System.Collections.Generic.Dictionary<string, object> data, global::System.Threading.CancellationToken cancellationToken)
            {
                // The interface copy of the claim call packs the string, the boxed int and the
                // dictionary reference in the same four slots.
                var ______arguments = new object[] { product, tokenId, data, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("ClaimProductTokenAsync", ______typeParameters5);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(string), typeof(int), typeof(global::System.Collections.Generic.Dictionary<string, object>), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.ProductManagement.IQuadaDorProductTokenApi.AttachDeviceAsync(string product, global::Snap.Core.ProductManagement.QuadaDorProductDeviceAttachBody requestBody, global::System.Threading.CancellationToken cancellationToken)
            {
                // Sends product and the attach body, with no result on success.
                var ______arguments = new object[] { product, requestBody, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("AttachDeviceAsync", ______typeParameters6);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(string), typeof(global::Snap.Core.ProductManagement.QuadaDorProductDeviceAttachBody), typeof(global::System.Threading.CancellationToken) };
        }

        /// <summary>
        /// Implements IQuadaDorSyncApi. Most of its values are strings, so its type lists guard
        /// little against reordering. Two of its methods return raw responses that the caller must
        /// dispose.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Snap.CoreRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SnapCoreSyncImplIQuadaDorSyncApi : global::Snap.Core.Sync.Impl.IQuadaDorSyncApi
        {
            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// Shared by the sixteen sync methods.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public SnapCoreSyncImplIQuadaDorSyncApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                // Stored as given. Every document-sync request of this instance goes through this
                // one client.
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<string> GetDocumentCurrentSyncValueAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // documentId at index 0 and the token at index 1.
                var ______arguments = new object[] { documentId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDocumentCurrentSyncValueAsync", ______typeParameters);
                // The sync value comes back as a plain string and is returned unchanged.
                return await ((global::System.Threading.Tasks.Task<string>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> GetDocumentCurrentTokensAsync(string documentId, string expectedSyncValue, global::System.Threading.CancellationToken cancellationToken)
            {
                // documentId at 0, expectedSyncValue at 1, token at 2. The two strings are
                // distinguished by position alone.
                var ______arguments = new object[] { documentId, expectedSyncValue, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDocumentCurrentTokensAsync", ______typeParameters0);
                // Returns the raw response message without reading it.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<string> GetDocumentCurrentMetadataAsync(string documentId, string expectedSyncValue, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same three-slot inputs as the token fetch, but this call returns the metadata as
                // a string instead of a raw response.
                var ______arguments = new object[] { documentId, expectedSyncValue, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDocumentCurrentMetadataAsync", ______typeParameters1);
                return await ((global::System.Threading.Tasks.Task<string>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::System.Tuple<string, string>>> GetDocumentSyncHistoryAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Single document id plus the token.
                var ______arguments = new object[] { documentId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDocumentSyncHistoryAsync", ______typeParameters2);
                // The history comes back as a read-only list of string pairs, returned as
                // produced.
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::System.Tuple<string, string>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> GetChangeSetTokensAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, global::System.Threading.CancellationToken cancellationToken)
            {
                // Four slots: targetDocumentId, fromSyncValue and toSyncValue at 0 to 2, and the
                // token at 3. Exchanging from and to would still match three string entries.
                var ______arguments = new object[] { targetDocumentId, fromSyncValue, toSyncValue, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetChangeSetTokensAsync", ______typeParameters3);
                // The change-set tokens come back as an undisposed response for the caller.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<string> GetChangeSetMetadataAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same four-slot shape as GetChangeSetTokensAsync; only the name and the string
                // result differ.
                var ______arguments = new object[] { targetDocumentId, fromSyncValue, toSyncValue, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetChangeSetMetadataAsync", ______typeParameters4);
                return await ((global::System.Threading.Tasks.Task<string>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task DeleteUserDocumentAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Deletes by document id with no result on success.
                var ______arguments = new object[] { documentId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteUserDocumentAsync", ______typeParameters5);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters5 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<bool> CanSyncDocument(string schemaVersion, global::System.Threading.CancellationToken cancellationToken)
            {
                // schemaVersion is the only non-token argument.
                var ______arguments = new object[] { schemaVersion, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CanSyncDocument", ______typeParameters6);
                // The task is cast to Task<bool> and its boolean result returned directly.
                return await ((global::System.Threading.Tasks.Task<bool>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters6 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// Calls through IQuadaDorSyncApi bind to this explicit
            /// GetDocumentCurrentSyncValueAsync. It reads ______typeParameters7, which repeats
            /// string then CancellationToken.
            /// </summary>
            async global::System.Threading.Tasks.Task<string> global::Snap.Core.Sync.Impl.IQuadaDorSyncApi.GetDocumentCurrentSyncValueAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Packs documentId and the token exactly as the public copy does.
                var ______arguments = new object[] { documentId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDocumentCurrentSyncValueAsync", ______typeParameters7);
                return await ((global::System.Threading.Tasks.Task<string>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters7 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> global::Snap.Core.Sync.Impl.IQuadaDorSyncApi.GetDocumentCurrentTokensAsync(string documentId, string expectedSyncValue, global::System.Threading.CancellationToken cancellationToken)
            {
                // The interface copy of the token fetch returns the raw response undisposed.
                var ______arguments = new object[] { documentId, expectedSyncValue, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDocumentCurrentTokensAsync", ______typeParameters8);
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters8 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<string> global::Snap.Core.Sync.Impl.IQuadaDorSyncApi.GetDocumentCurrentMetadataAsync(string documentId, string expectedSyncValue, global::System.Threading.CancellationToken cancellationToken)
            {
                var ______arguments = new object[] { documentId, expectedSyncValue, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDocumentCurrentMetadataAsync", ______typeParameters9);
                return await ((global::System.Threading.Tasks.Task<string>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters9 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::System.Tuple<string, string>>> global::Snap.Core.Sync.Impl.IQuadaDorSyncApi.GetDocumentSyncHistoryAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // Sends the document id; the history list is returned unchanged.
                var ______arguments = new object[] { documentId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetDocumentSyncHistoryAsync", ______typeParameters10);
                return await ((global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::System.Tuple<string, string>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters10 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> global::Snap.Core.Sync.Impl.IQuadaDorSyncApi.GetChangeSetTokensAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, global::System.Threading.CancellationToken cancellationToken)
            {
                // Same four values in the same order as the public copy, matching
                // ______typeParameters11.
                var ______arguments = new object[] { targetDocumentId, fromSyncValue, toSyncValue, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetChangeSetTokensAsync", ______typeParameters11);
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters11 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<string> global::Snap.Core.Sync.Impl.IQuadaDorSyncApi.GetChangeSetMetadataAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, global::System.Threading.CancellationToken cancellationToken)
            {
                var ______arguments = new object[] { targetDocumentId, fromSyncValue, toSyncValue, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetChangeSetMetadataAsync", ______typeParameters12);
                return await ((global::System.Threading.Tasks.Task<string>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters12 = new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.Sync.Impl.IQuadaDorSyncApi.DeleteUserDocumentAsync(string documentId, global::System.Threading.CancellationToken cancellationToken)
            {
                // No result; a failed delete throws from this await.
                var ______arguments = new object[] { documentId, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("DeleteUserDocumentAsync", ______typeParameters13);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters13 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<bool> global::Snap.Core.Sync.Impl.IQuadaDorSyncApi.CanSyncDocument(string schemaVersion, global::System.Threading.CancellationToken cancellationToken)
            {
                // Returns the boolean from the interface path exactly as produced.
                var ______arguments = new object[] { schemaVersion, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("CanSyncDocument", ______typeParameters14);
                return await ((global::System.Threading.Tasks.Task<bool>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// The last array of this class; it must match ______typeParameters6 entry for entry.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters14 = new global::System.Type[] { typeof(string), typeof(global::System.Threading.CancellationToken) };
        }

        /// <summary>
        /// Implements IQuadaDorSyncUploadApi. Each method sends one StreamPart, and that stream
        /// must stay open until the returned task finishes.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Snap.CoreRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SnapCoreSyncImplIQuadaDorSyncUploadApi : global::Snap.Core.Sync.Impl.IQuadaDorSyncUploadApi
        {
            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// Shared by the six sync upload methods.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public SnapCoreSyncImplIQuadaDorSyncUploadApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                // Stored without checks; the streams passed to the methods below are sent over
                // this client.
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task AddUserDocumentAsync(string documentType, global::Refit.StreamPart documentStream, global::System.Threading.CancellationToken cancellationToken)
            {
                // documentType at index 0 and the StreamPart at index 1 by reference, then the
                // token. This method neither reads nor closes the stream.
                var ______arguments = new object[] { documentType, documentStream, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("AddUserDocumentAsync", ______typeParameters);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(string), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> PullChanges(string documentId, string expectedSyncValue, global::Refit.StreamPart tokenStream, string fromSyncValue, global::System.Threading.CancellationToken cancellationToken)
            {
                // Five slots in declaration order. documentId is at 0, expectedSyncValue at 1, the
                // StreamPart at 2, fromSyncValue at 3 and the token at 4. The stream sits between
                // strings, so the type array fixes its position but not the order of the strings
                // around it.
                var ______arguments = new object[] { documentId, expectedSyncValue, tokenStream, fromSyncValue, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("PullChanges", ______typeParameters0);
                // Returns the raw response for the caller to read and dispose.
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// {string, string, StreamPart, string, CancellationToken}. Moving fromSyncValue before
            /// the stream in the interface would need this array and the argument array to change
            /// together.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task PushChanges(string documentId, string expectedSyncValue, global::Refit.StreamPart changeSetStream, global::System.Threading.CancellationToken cancellationToken)
            {
                // documentId, expectedSyncValue, the change-set StreamPart and the token, four
                // slots.
                var ______arguments = new object[] { documentId, expectedSyncValue, changeSetStream, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("PushChanges", ______typeParameters1);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.Sync.Impl.IQuadaDorSyncUploadApi.AddUserDocumentAsync(string documentType, global::Refit.StreamPart documentStream, global::System.Threading.CancellationToken cancellationToken)
            {
                // The interface copy sends documentType and the stream reference in the same two
                // slots as the public copy.
                var ______arguments = new object[] { documentType, documentStream, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("AddUserDocumentAsync", ______typeParameters2);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[] { typeof(string), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> global::Snap.Core.Sync.Impl.IQuadaDorSyncUploadApi.PullChanges(string documentId, string expectedSyncValue, global::Refit.StreamPart tokenStream, string fromSyncValue, global::System.Threading.CancellationToken cancellationToken)
            {
                // Builds the same five-slot array as the public PullChanges, with the stream at
                // index 2.
                var ______arguments = new object[] { documentId, expectedSyncValue, tokenStream, fromSyncValue, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("PullChanges", ______typeParameters3);
                return await ((global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters3 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(string), typeof(global::System.Threading.CancellationToken) };

            /// <inheritdoc />
            async global::System.Threading.Tasks.Task global::Snap.Core.Sync.Impl.IQuadaDorSyncUploadApi.PushChanges(string documentId, string expectedSyncValue, global::Refit.StreamPart changeSetStream, global::System.Threading.CancellationToken cancellationToken)
            {
                // Four slots with the stream at index 2, matching ______typeParameters4.
                var ______arguments = new object[] { documentId, expectedSyncValue, changeSetStream, cancellationToken };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("PushChanges", ______typeParameters4);
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters4 = new global::System.Type[] { typeof(string), typeof(string), typeof(global::Refit.StreamPart), typeof(global::System.Threading.CancellationToken) };
        }

        /// <summary>
        /// Implements ITokenWebApi, a one-operation client whose single call posts a form
        /// dictionary and returns an AccessToken. Its token parameter is named ct, which makes no
        /// difference here, since arrays are built by position, not name. Like the other classes,
        /// it writes the operation twice, and the interface copy is the one outside callers reach.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Snap.CoreRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SnapCoreSyncImplITokenWebApi : global::Snap.Core.Sync.Impl.ITokenWebApi
        {
            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// The single builder used by both copies of GetToken.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public SnapCoreSyncImplITokenWebApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                // Stored as given, without checks.
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<global::Snap.Core.Sync.Impl.TokenApi.AccessToken> GetToken(global::System.Collections.Generic.Dictionary<string, object> formData, global::System.Threading.CancellationToken ct)
            {
                // formData goes in by reference at index 0 and ct at index 1.
                var ______arguments = new object[] { formData, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetToken", ______typeParameters);
                // Returns the AccessToken from the awaited task unchanged. Nothing here caches the
                // token for later calls.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Sync.Impl.TokenApi.AccessToken>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// {Dictionary&lt;string, object&gt;, CancellationToken}, matching the two argument
            /// slots.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.Collections.Generic.Dictionary<string, object>), typeof(global::System.Threading.CancellationToken) };
            /// <summary>
            /// Explicit GetToken, the copy that interface callers of ITokenWebApi reach. It repeats
            /// the public method's two-slot packing and reads ______typeParameters0.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::Snap.Core.Sync.Impl.TokenApi.AccessToken> global::Snap.Core.Sync.Impl.ITokenWebApi.GetToken(global::System.Collections.Generic.Dictionary<string, object> formData, global::System.Threading.CancellationToken ct)
            {
                var ______arguments = new object[] { formData, ct };
                var ______func = requestBuilder.BuildRestResultFuncForMethod("GetToken", ______typeParameters0);
                // Returns the AccessToken as produced, and rethrows any failure from the request.
                return await ((global::System.Threading.Tasks.Task<global::Snap.Core.Sync.Impl.TokenApi.AccessToken>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            /// <summary>
            /// Holds the same two types as ______typeParameters and must stay equal to it, since
            /// both arrays look up the same interface method.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.Collections.Generic.Dictionary<string, object>), typeof(global::System.Threading.CancellationToken) };
        }
    }
}
#pragma warning restore
#nullable enable
