/*
 * Searches an occurrence tree depth-first for the occurrence whose path identifier, built by
 * ObjectInfoUtil, matches the requested path ignoring case. Returns null when nothing matches or
 * the walk fails.
 */
using System;
using System.Collections;
using JalbeMex.McpFramework;
using Microsoft.Extensions.Logging;
using Inv = Inventor;

namespace JalbeMex.Mcp.Utilities
{
   public static class ComponentUtil
   {
      public static Inv.ComponentOccurrence FindOccurrenceByPath(IEnumerable occurrences, string occurrencePath)
      {
         try
         {
            // Each occurrence is checked before its sub-occurrences, so the first match in
            // pre-order wins. An exception while reading a child's subtree is swallowed and the
            // search goes on to the next sibling. An exception at this level is logged and ends
            // this level with null.
            foreach (Inv.ComponentOccurrence occ in occurrences)
            {
               string currentPath = ObjectInfoUtil.CreateOccurrencePathIdentifier(occ);
               if (currentPath != null && currentPath.Equals(occurrencePath, StringComparison.OrdinalIgnoreCase))
               {
                  return occ;
               }

               // Recurse into sub-occurrences.
               try
               {
                  Inv.ComponentOccurrence found = FindOccurrenceByPath(occ.SubOccurrences, occurrencePath);
                  if (found != null)
                  {
                     return found;
                  }
               }
               catch
               {
                  // Sub-occurrences may not be accessible; continue.
               }
            }
         }
         catch (Exception ex)
         {
            LoggerService.Get("ComponentUtil").LogError(ex, "Exception while finding occurrence by path: " + occurrencePath);
         }
         return null;
      }
   }
}
