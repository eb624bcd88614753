namespace MFGInterop
{
     using System;

     /// <summary>
     /// Class used to send message and percentage with the event.
     /// </summary>
     public sealed class ProcessEventArgs : EventArgs
     {
         /// <summary>
         /// Initializes a new instance of the ProcessEventArgs class.
         /// </summary>
         public ProcessEventArgs()
         {
         }

         /// <summary>
         /// This property can be used to pass the message for the event.
         /// </summary>
         public string Message { get; set; }

         /// <summary>
         /// This property can be used to pass the percentage complete for the event.
         /// </summary>
         public int Percentage { get; set; }
     }
}
