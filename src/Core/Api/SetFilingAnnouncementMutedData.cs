/*
 * Reply of SetFilingAnnouncementMuted: the updated user, with its id and the ids of the companies
 * whose filing announcements are muted. Each property wraps a readonly backing field behind an
 * init accessor. Values can therefore be set only during deserialization or object initialization.
 */
using System;
using System.Collections.Generic;

namespace Weldefen.Core.Api
{
   public sealed record SetFilingAnnouncementMutedData : IOperationData
   {
     /// <summary>
     /// nameof gives the property name, SetFilingAnnouncementMuted, so the operation name follows a
     /// rename of that property.
     /// </summary>
     public static global::System.String OperationName => nameof(
       SetFilingAnnouncementMuted);

      private readonly global::Weldefen.Core.Api.SetFilingAnnouncementMutedData.User? m_setFilingAnnouncementMuted;

      /// <summary>
      /// The attribute binds the lower-case JSON field to the upper-case property.
      /// </summary>
      [global::System.Text.Json.Serialization.JsonPropertyName("setFilingAnnouncementMuted")]
      public global::Weldefen.Core.Api.SetFilingAnnouncementMutedData.User? SetFilingAnnouncementMuted
      {
         get
         {
            return m_setFilingAnnouncementMuted;
         }
         
         // An init accessor may assign a readonly field, which keeps the reply immutable once it
         // is built.
         init
         {
            m_setFilingAnnouncementMuted = value;
         }
      }

      public record User
      {
         private readonly global::System.String m_id;
         private readonly global::System.Collections.Generic.List<global::System.String> m_mutedFilingCompanyIds;
         [global::System.Text.Json.Serialization.JsonPropertyName("id")]
         public global::System.String Id
         {
            get
            {
               return m_id;
            }
            
            init
            {
               m_id = value;
            }
         }
         /// <summary>
         /// Record equality compares this list by reference, so two replies with the same ids are
         /// equal only if they share the list instance.
         /// </summary>
         [global::System.Text.Json.Serialization.JsonPropertyName("mutedFilingCompanyIds")]
         public global::System.Collections.Generic.List<global::System.String> MutedFilingCompanyIds
         {
            get
            {
               return m_mutedFilingCompanyIds;
            }
            
            init
            {
               m_mutedFilingCompanyIds = value;
            }
         }
      }
   }
}
