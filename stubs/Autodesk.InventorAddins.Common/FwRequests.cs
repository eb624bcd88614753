// Stand-in for the vendor's shared add-in framework (Autodesk.InventorAddins.Common): the request
// manager that runs an add-in's registered requests by id, each in a transaction of the host
// named after it, and the document and transient-object helpers that the requests use.
using System;
using System.Collections.Generic;
using System.Reflection;
using Inventor;

namespace Autodesk.InventorAddins.Common
{
    /// <summary>Gives a request class the id under which it is executed.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FwRequestIdAttribute : System.Attribute
    {
        public FwRequestIdAttribute(string id) => Id = id;

        public string Id { get; }
    }

    /// <summary>Thrown by a request to abort itself with a message for the user.</summary>
    public class RequestExecutionException : Exception
    {
        public RequestExecutionException(string message) : base(message)
        {
        }
    }

    /// <summary>The outcome of one executed request: OK, or the message it failed with.</summary>
    public class FwRequestResult
    {
        public FwRequestResult(string errorResult) => ErrorResult = errorResult;

        public string ErrorResult { get; }

        public bool IsOK() => ErrorResult == null;
    }

    /// <summary>
    /// A request: OnExecute does the work on the document, OnPostExecute follows a success and
    /// OnAbortExecute a failure. A request that is recorded writes its arguments to a script and
    /// reads them back on replay.
    /// </summary>
    public abstract class FwRequest
    {
        /// <summary>The arguments the request was executed with.</summary>
        public object CmdArgs { get; set; }

        /// <summary>The kind of change the request makes, given to the host with its transaction.</summary>
        public CommandTypesEnum ChangeType { get; set; }

        /// <summary>Whether the request runs in a transaction of the host (the default).</summary>
        public bool Transact { get; set; } = true;

        /// <summary>True while the request is executed again from a recorded script.</summary>
        public bool ReplayingTranscript { get; set; }

        public virtual string DisplayName => GetType().Name;

        public abstract void OnExecute(_Document document, NameValueMap context);

        public virtual void OnPostExecute()
        {
        }

        public virtual void OnAbortExecute()
        {
        }

        public virtual void OnReadFromScript(_Document document, string inputs, NameValueMap context)
        {
        }

        public virtual void OnWriteToScript(_Document document, NameValueMap context, out string resultInputs) =>
            resultInputs = string.Empty;

        protected void ThrowRequestExecutionException(string message) => throw new RequestExecutionException(message);
    }

    /// <summary>
    /// Registers an add-in's request classes and executes them by id on the active edit document.
    /// </summary>
    public class FwRequestMgr
    {
        private readonly Dictionary<string, Type> requests = new Dictionary<string, Type>();

        public FwRequestMgr(Application application, string clientId)
        {
            Application = application;
            ClientId = clientId;
            FwTransientDataUtils.Application = application;
        }

        public Application Application { get; }
        public string ClientId { get; }

        /// <summary>Registers a request class under the id of its FwRequestId attribute.</summary>
        public void AddRequest(Type requestType) =>
            requests[requestType.GetCustomAttribute<FwRequestIdAttribute>().Id] = requestType;

        /// <summary>
        /// Runs the request on the active edit document. A failure aborts the transaction and, when
        /// asked, is shown (here on standard error, as the stand-in host has no window).
        /// </summary>
        public FwRequestResult Execute(string requestId, object cmdArgs, bool showError = true)
        {
            var request = (FwRequest)Activator.CreateInstance(requests[requestId], true);
            request.CmdArgs = cmdArgs;
            var document = Application.ActiveEditDocument;
            var context = Application.TransientObjects.CreateNameValueMap();
            var transaction = request.Transact ? Application.TransactionManager.StartTransaction(document, request.DisplayName) : null;
            try
            {
                request.OnExecute(document, context);
                request.OnPostExecute();
                transaction?.End();
                return new FwRequestResult(null);
            }
            catch (Exception e)
            {
                request.OnAbortExecute();
                transaction?.Abort();
                var message = (e as RequestExecutionException)?.Message ?? e.ToString();
                if (showError)
                    Console.Error.WriteLine($"{request.DisplayName}: {message}");
                return new FwRequestResult(message);
            }
        }

        /// <summary>Forgets the registered requests; the add-in detaches on unload.</summary>
        public void Detach() => requests.Clear();
    }

    public static class FwDocumentUtils
    {
        /// <summary>The component definition of a part or assembly, null for other documents.</summary>
        public static ComponentDefinition getComponentDefinition(Document document) =>
            (document as PartDocument)?.ComponentDefinition ?? (ComponentDefinition)(document as AssemblyDocument)?.ComponentDefinition;

        /// <summary>True when the document is gone or no longer open in the host.</summary>
        public static bool IsClosed(Document document)
        {
            try
            {
                return document == null || !document.Open;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }

    public static class FwTransientDataUtils
    {
        /// <summary>The host application, set when the add-in creates its request manager.</summary>
        public static Application Application { get; set; }

        public static ObjectCollection CreateObjectCollection() => Application.TransientObjects.CreateObjectCollection();
    }

    public static class FwDocumentExtensions
    {
        public static bool isPartDocument(this _Document document) => document.DocumentType == DocumentTypeEnum.kPartDocumentObject;
    }

    public static class WpfUtilities
    {
        /// <summary>Makes the native window the owner of the WPF window, so it stays on top of it.</summary>
        public static void SetOwnerWindow(System.Windows.Window window, IntPtr owner) =>
            new System.Windows.Interop.WindowInteropHelper(window).Owner = owner;
    }
}
