using System;
using System.Collections.Generic;
using System.Linq;
using AddinNETFramework;
using Inventor;
using InteractiveTutorial.DataContracts;
using InteractiveTutorial.EventPayloads;
using InteractiveTutorial.Properties;

namespace InteractiveTutorial
{
    /// <summary>
    /// Carries out the events that the pages ask of the host. The host's main pane, side pane and
    /// dialog show pages of the web app: the events go on to them through the bridge, a
    /// navigation telling a pane which page to show. Loading a step's model, capturing the active
    /// document as a step's model, checking and saving the active document are the host's own and
    /// are done here.
    /// </summary>
    internal class TutorialEventsHandler
    {
        internal TutorialEventsHandler(InteractiveTutorialServer interactiveTutorialServer)
        {
            InteractiveTutorialServer = interactiveTutorialServer;
            TutorialsApiHelper = new TutorialsApiHelper(interactiveTutorialServer);
            PlaybackApiHelper = new PlaybackApiHelper(interactiveTutorialServer);
        }

        internal InteractiveTutorialServer InteractiveTutorialServer { get; }
        internal TutorialsApiHelper TutorialsApiHelper { get; }
        internal PlaybackApiHelper PlaybackApiHelper { get; }

        /// <summary>The side pane plays a tutorial (rather than editing one).</summary>
        internal bool SidePanelModeIsPlay { get; private set; }

        internal void HandleEvent(PacketBase packet)
        {
            switch (packet.LwsEvent)
            {
                case TEEvents.LoadStep:
                    PlaybackApiHelper.LoadStep(((LoadStep)packet).Data);
                    return;
                case TEEvents.CaptureData:
                    CaptureActiveDocument(((TutorialPacketBase)packet).Data);
                    return;
                case TEEvents.IsActiveDocumentValid:
                    SendActiveDocumentValid();
                    return;
                case TEEvents.SaveActiveDocument:
                    SaveActiveDocument();
                    return;
                case TEEvents.NavigateSidePane:
                    SidePanelModeIsPlay = ((NavigatePane)packet).Data.DestUrl.Contains("/TutorialPlayer");
                    break;
            }
            InteractiveTutorialServer.AppBridgeManager.SendMessage(new PacketPayload(packet));
        }

        /// <summary>
        /// Copies the active document into the tutorial as the step's model and sends the step's
        /// new model properties.
        /// </summary>
        private void CaptureActiveDocument(TutorialModelData modelData)
        {
            Tutorial tutorial = InteractiveTutorialServer.DocStore.GetTutorial(modelData.TutorialId);
            Document document = InteractiveTutorialServer.InventorApplication.ActiveDocument;
            if (tutorial == null || document == null)
                return;

            string modelState = document.ModelStateName;
            var modelDocs = new ModelDocs
            {
                Data = new ModelDocsData
                {
                    Value = string.IsNullOrEmpty(modelState) ? document.FullFileName : $"{document.FullFileName}<{modelState}>",
                    Dependencies = (document as AssemblyDocument)?.ReferencedDocuments.Cast<Document>().Select(referenced => referenced.FullFileName).ToList() ?? new List<string>()
                }
            };
            tutorial = CaptureDocuments.CopyDocuments(tutorial, modelData.StepNo, modelDocs);

            StepProps stepProps = tutorial.Steps.ElementAtOrDefault(modelData.StepNo - 1)?.StepProps;
            InteractiveTutorialServer.AppBridgeManager.SendMessage(new OnCaptureModelDataEventPayload(stepProps == null ? null : new StepPropsData
            {
                StepNo = modelData.StepNo,
                TutorialModelPath = stepProps.TutorialModelPath,
                DefaultActiveSketchName = stepProps.DefaultActiveSketchName,
                VideoPath = stepProps.VideoPath
            }));
        }

        /// <summary>Sends whether the active document is a part or an assembly saved to its file.</summary>
        private void SendActiveDocumentValid()
        {
            Document document = InteractiveTutorialServer.InventorApplication.ActiveDocument;
            bool isModel = document?.DocumentType == DocumentTypeEnum.kPartDocumentObject || document?.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject;
            InteractiveTutorialServer.AppBridgeManager.SendMessage(new OnActiveDocumentValidPayload(new ActiveDocument
            {
                IsValid = isModel && !string.IsNullOrEmpty(document.FullFileName) && !document.Dirty
            }));
        }

        /// <summary>Saves the active document and sends its full file name.</summary>
        private void SaveActiveDocument()
        {
            Document document = InteractiveTutorialServer.InventorApplication.ActiveDocument;
            document?.Save();
            InteractiveTutorialServer.AppBridgeManager.SendMessage(new OnActiveDocumentSavedPayload(new ActiveDoc { FullFileName = document?.FullFileName }));
        }

        /// <summary>The bridge to the web app could not be started.</summary>
        internal void ShowConnectionFailed()
        {
            Console.Error.WriteLine($"{TutorialAddinResources.ErrorStartingWebServerHeadline}: {TutorialAddinResources.ErrorStartingWebServerTagline}");
        }

        /// <summary>A request to the tutorial service failed.</summary>
        internal void ShowGeneralError()
        {
            Console.Error.WriteLine($"{TutorialAddinResources.ErrorGeneralHeadline}: {TutorialAddinResources.ErrorGeneralTagline}");
        }
    }
}
