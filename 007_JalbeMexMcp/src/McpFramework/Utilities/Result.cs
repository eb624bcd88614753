// This program's own tool results, paging and result cache.
using System.Collections.Concurrent;
using System.Linq;
using JalbeMex.Mcp.Utilities;

namespace JalbeMex.McpFramework.Utilities
{
   /// <summary>What a tool returns: whether it worked, a message, and its data.</summary>
   public class Result<T>
   {
      public bool Success { get; set; }
      public string Message { get; set; }
      public T? Data { get; set; }
   }

   public class ResultWithPages<T> : Result<T>
   {
      public PaginationMetadata? Pagination { get; set; }
   }

   /// <summary>A 1-based page number and a page size.</summary>
   public class PaginationRequest(int pageNumber, int pageSize)
   {
      public int PageNumber { get; } = Math.Max(1, pageNumber);
      public int PageSize { get; } = Math.Max(1, pageSize);
   }

   public class PaginatedItems<T>
   {
      public List<T> Items { get; set; }
      public PaginationMetadata Pagination { get; set; }
   }

   public static class PaginationUtil
   {
      /// <summary>Takes one page of the items; the metadata always counts the whole list.</summary>
      public static PaginatedItems<T> Paginate<T>(List<T> items, PaginationRequest request)
      {
         int totalPages = (items.Count + request.PageSize - 1) / request.PageSize;
         bool hasNextPage = request.PageNumber < totalPages;
         return new PaginatedItems<T>
         {
            Items = items.Skip((request.PageNumber - 1) * request.PageSize).Take(request.PageSize).ToList(),
            Pagination = new PaginationMetadata
            {
               TotalCount = items.Count,
               PageNumber = request.PageNumber,
               TotalPages = totalPages,
               HasNextPage = hasNextPage,
               NextPageNumber = hasNextPage ? request.PageNumber + 1 : null,
               RemainingCount = Math.Max(0, items.Count - request.PageNumber * request.PageSize),
            },
         };
      }
   }

   /// <summary>Results kept by key for about three minutes, so that later pages reuse them.</summary>
   public class ToolCache<T>
   {
      private static readonly TimeSpan _Expiry = TimeSpan.FromMinutes(3);
      private readonly ConcurrentDictionary<string, (DateTime Expires, T Value)> _Entries = new();

      public bool TryGet(string key, out T? value)
      {
         if (_Entries.TryGetValue(key, out var entry) && entry.Expires > DateTime.UtcNow)
         {
            value = entry.Value;
            return true;
         }
         _Entries.TryRemove(key, out _);
         value = default;
         return false;
      }

      public void Set(string key, T value) => _Entries[key] = (DateTime.UtcNow + _Expiry, value);

      public void Clear() => _Entries.Clear();
   }
}
