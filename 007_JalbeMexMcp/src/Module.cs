/*
 * Entry point for the host. Initialize sets up InvMcpFramework with the Inventor application and
 * then registers one InvMcpServer under the fixed server name; Uninitialize undoes both in the
 * reverse order. It also serves WPF resource dictionaries, loaded from the assembly's XAML on
 * first access and then cached, which supply the server title and transaction names.
 */
using System;
using System.Windows;
using System.Text.Json;
using JalbeMex.Mcp.Interfaces;
using JalbeMex.McpDefinition;
using JalbeMex.McpFramework;
using Inv = Inventor;

namespace JalbeMex.Mcp
{
   public static class Module
   {
      /// <summary>
      /// Returns true whenever both calls complete without throwing.
      /// </summary>
      public static bool Initialize(Inv.Application invApp, Func<string, string> func_NotifyAA)
      {
         InvMcpFramework.Initialize(invApp, func_NotifyAA);
         _RegisterInvMcp();
         return true;
      }

      public static void Uninitialize()
      {
         _UnregisterInvMcp();
         InvMcpFramework.Uninitialize();
      }

      private static void _RegisterInvMcp()
      {
	      // The registered server gets no transport, so it creates its own InvTransport on its
	      // first Start.
	      InvMcpFramework.RegisterMcpServer(Consts.INV_MCP_SERVER_NAME, (string)General["InvMcpTitleText"], new InvMcpServer(Consts.InventorToolsCollection));
      }
      
      private static void _UnregisterInvMcp()
      {
	      InvMcpFramework.UnregisterMcpServer(Consts.INV_MCP_SERVER_NAME);
      }

      /// <summary>
      /// This server shares the caller's transport, so HandleMessageAsync on it does not throw
      /// before Start.
      /// </summary>
      public static ICustomMcpAbstraction CreateMcpServerUsing(InvTransport port)
      {
         return new InvMcpServer(port, Consts.InventorToolsCollection);
      }

      // The dictionaries are kept in a nested class: a runtime without WPF then still loads
      // Module and runs all of it but the resource lookups.
      private static class _Loaded
      {
         internal static ResourceDictionary _TxnNames = null;
         internal static ResourceDictionary _General = null;
      }
      internal static ResourceDictionary TxnNames { get => _LoadResourcesIfNull(ref _Loaded._TxnNames, "/InvMcp;component/Resources/TxnNames.xaml"); }
      internal static ResourceDictionary General { get => _LoadResourcesIfNull(ref _Loaded._General, "/InvMcp;component/Resources/General.xaml"); }

      /// <summary>
      /// Loads lazily through the ref to the cached field, so each dictionary is read once. If the
      /// resource is not a ResourceDictionary, the field stays null and loading is tried again on
      /// the next access.
      /// </summary>
      private static ResourceDictionary _LoadResourcesIfNull(ref ResourceDictionary input, string resourcePath)
      {
         if (input == null)
         {
            Uri resourceUri = new(resourcePath, UriKind.RelativeOrAbsolute);
            input = Application.LoadComponent(resourceUri) as ResourceDictionary;
         }
         return input;
      }
   }
}
