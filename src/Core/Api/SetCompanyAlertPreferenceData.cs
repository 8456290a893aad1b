/*
 * Holds the deserialized result of the SetCompanyAlertPreference operation: one property, read
 * from the JSON key setCompanyAlertPreference, carries a nested User with an id, muted filing
 * company ids and company alert preferences. Every property is backed by a readonly field set only
 * through an init accessor, so values are fixed once construction or deserialization ends.
 */
using System;
using System.Collections.Generic;

namespace Weldefen.Core.Api
{
   public sealed record SetCompanyAlertPreferenceData : IOperationData
   {
     /// <summary>
     /// nameof turns the property name into the text SetCompanyAlertPreference, so this value
     /// follows any rename of that property.
     /// </summary>
     public static global::System.String OperationName => nameof(
       SetCompanyAlertPreference);

      /// <summary>
      /// Stays null when the JSON has no setCompanyAlertPreference key or holds null there.
      /// </summary>
      private readonly global::Weldefen.Core.Api.SetCompanyAlertPreferenceData.User? m_setCompanyAlertPreference;

      [global::System.Text.Json.Serialization.JsonPropertyName("setCompanyAlertPreference")]
      public global::Weldefen.Core.Api.SetCompanyAlertPreferenceData.User? SetCompanyAlertPreference
      {
         get
         {
            return m_setCompanyAlertPreference;
         }
         
         init
         {
            m_setCompanyAlertPreference = value;
         }
      }

      /// <summary>
      /// Record equality compares the two list fields by reference, not by their items.
      /// </summary>
      public record User
      {
         private readonly global::System.String m_id;
         /// <summary>
         /// The init accessor stores the given list itself, not a copy, so changes made through
         /// that reference show here.
         /// </summary>
         private readonly global::System.Collections.Generic.List<global::System.String> m_mutedFilingCompanyIds;
         private readonly global::System.Collections.Generic.List<global::Weldefen.Core.Api.CompanyAlertPreference> m_companyAlertPreferences;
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
         [global::System.Text.Json.Serialization.JsonPropertyName("companyAlertPreferences")]
         public global::System.Collections.Generic.List<global::Weldefen.Core.Api.CompanyAlertPreference> CompanyAlertPreferences
         {
            get
            {
               return m_companyAlertPreferences;
            }
            
            init
            {
               m_companyAlertPreferences = value;
            }
         }
      }
   }
}
