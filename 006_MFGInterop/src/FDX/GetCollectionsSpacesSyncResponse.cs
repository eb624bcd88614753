/*
 * Data classes for a response that holds assets and their relationships, each with audit records,
 * an id, and attribute and component references given as an id and a URL.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MFGInterop.FDX
{
    /// <summary>
    /// The properties are settable so a JSON serializer can fill them; a collection absent from the
    /// input stays null.
    /// </summary>
    public sealed class GetCollectionsSpacesSyncResponse
    {
        #region Public Properties
        public IReadOnlyCollection<AssetEntity> Assets { get; set; }

        public IReadOnlyCollection<RelationshipEntity> Relationships { get; set; }
        #endregion
    }

    public sealed class AssetEntity
    {
        #region Public Properties
        public AuditObjectEntity CreatedBy { get; set; }

        public AuditObjectEntity LastModifiedBy { get; set; }

        public string Id { get; set; }

        public AttributesEntity Attributes { get; set; }

        public ComponentsEntity Components { get; set; }

        #endregion
    }

    public sealed class AttributesEntity
    {
        #region Public Properties
        public string Id { get; set; }

        public string Url { get; set; }
        #endregion
    }

    public sealed class ComponentsEntity
    {
        public string Id { get; set; }

        public string Url { get; set; }
    }

    public sealed class AuditObjectEntity
    {
        #region Public Properties
        public string UserId { get; set; }

        public string ServiceId { get; set; }

        /// <summary>
        /// Nullable, so a missing date stays null rather than becoming DateTime.MinValue.
        /// </summary>
        public System.DateTime? Date { get; set; }
        #endregion
    }

    /// <summary>
    /// Same shape as AssetEntity.
    /// </summary>
    public sealed class RelationshipEntity
    {
        public AuditObjectEntity CreatedBy { get; set; }

        public AuditObjectEntity LastModifiedBy { get; set; }

        public string Id { get; set; }

        public AttributesEntity Attributes { get; set; }

        public ComponentsEntity Components { get; set; }
    }
}
