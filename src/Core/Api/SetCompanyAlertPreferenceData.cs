using System;
using System.Collections.Generic;

namespace Weldefen.Core.Api
{
   public sealed record SetCompanyAlertPreferenceData : IOperationData
   {
     /// <summary>
     /// OperationName is nameof of the property below, so it is always the exact member name
     /// "SetCompanyAlertPreference"; renaming the property changes the operation name sent to or
     /// matched against the server.
     /// </summary>
     public static global::System.String OperationName => nameof(
       SetCompanyAlertPreference);

      /// <summary>
      /// Nullable, so a reply whose field is null or absent leaves this null; callers must check
      /// before reading the user.
      /// </summary>
      private readonly global::Weldefen.Core.Api.SetCompanyAlertPreferenceData.User? m_setCompanyAlertPreference;

      /// <summary>
      /// The JSON name is fixed by the attribute, so the C# property can be renamed without
      /// changing the wire field, except that OperationName follows the C# name.
      /// </summary>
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
      /// Nested records with the same name User are separate types per operation, so one cannot be
      /// passed where another is expected.
      /// </summary>
      public record User
      {
         /// <summary>
         /// Strings are not checked on init, so a missing field leaves them null despite the
         /// non-nullable type.
         /// </summary>
         private readonly global::System.String m_id;
         /// <summary>
         /// Holds the full muted list after the change, not a delta; an empty list means no
         /// companies are muted.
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

   public sealed record SetFilingAnnouncementMutedData : IOperationData
   {
     /// <summary>
     /// nameof yields "SetFilingAnnouncementMuted"; a rename of the property silently changes this
     /// name, so rename both together with the server operation.
     /// </summary>
     public static global::System.String OperationName => nameof(
       SetFilingAnnouncementMuted);

      private readonly global::Weldefen.Core.Api.SetFilingAnnouncementMutedData.User? m_setFilingAnnouncementMuted;

      [global::System.Text.Json.Serialization.JsonPropertyName("setFilingAnnouncementMuted")]
      public global::Weldefen.Core.Api.SetFilingAnnouncementMutedData.User? SetFilingAnnouncementMuted
      {
         get
         {
            return m_setFilingAnnouncementMuted;
         }
         
         init
         {
            m_setFilingAnnouncementMuted = value;
         }
      }

      public record User
      {
         private readonly global::System.String m_id;
         /// <summary>
         /// The same full muted list as in SetCompanyAlertPreferenceData.User, so either reply can
         /// refresh the muted set.
         /// </summary>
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

   public sealed record SetInvestorOptInData : IOperationData
   {
     /// <summary>
     /// nameof yields "SetInvestorOptIn"; keep the property name aligned with the server operation.
     /// </summary>
     public static global::System.String OperationName => nameof(
       SetInvestorOptIn);

      /// <summary>
      /// A plain Boolean defaults to false, so a reply missing this field reads the same as an
      /// explicit false.
      /// </summary>
      private readonly global::System.Boolean m_setInvestorOptIn;

      [global::System.Text.Json.Serialization.JsonPropertyName("setInvestorOptIn")]
      public global::System.Boolean SetInvestorOptIn
      {
         get
         {
            return m_setInvestorOptIn;
         }
         
         init
         {
            m_setInvestorOptIn = value;
         }
      }
   }

   public sealed record SetPortfolioAlertConfigData : IOperationData
   {
     /// <summary>
     /// nameof yields "SetPortfolioAlertConfig"; renaming the property changes the operation name.
     /// </summary>
     public static global::System.String OperationName => nameof(
       SetPortfolioAlertConfig);

      private readonly global::Weldefen.Core.Api.SetPortfolioAlertConfigData.User? m_setPortfolioAlertConfig;

      [global::System.Text.Json.Serialization.JsonPropertyName("setPortfolioAlertConfig")]
      public global::Weldefen.Core.Api.SetPortfolioAlertConfigData.User? SetPortfolioAlertConfig
      {
         get
         {
            return m_setPortfolioAlertConfig;
         }
         
         init
         {
            m_setPortfolioAlertConfig = value;
         }
      }

      public record User
      {
         private readonly global::System.String m_id;
         private readonly global::Weldefen.Core.Api.PortfolioAlertConfig m_portfolioAlertConfig;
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
         [global::System.Text.Json.Serialization.JsonPropertyName("portfolioAlertConfig")]
         public global::Weldefen.Core.Api.PortfolioAlertConfig PortfolioAlertConfig
         {
            get
            {
               return m_portfolioAlertConfig;
            }
            
            init
            {
               m_portfolioAlertConfig = value;
            }
         }
      }
   }

   public sealed record SpokenBriefingData : IOperationData
   {
     /// <summary>
     /// nameof yields "SpokenBriefing"; renaming the property changes the operation name.
     /// </summary>
     public static global::System.String OperationName => nameof(
       SpokenBriefing);

      /// <summary>
      /// Not declared nullable, yet a missing or null field still deserializes to null; nullable
      /// annotations are not enforced by System.Text.Json here.
      /// </summary>
      private readonly global::Weldefen.Core.Api.SpokenBriefingData.SpokenBriefingItem m_spokenBriefing;

      [global::System.Text.Json.Serialization.JsonPropertyName("spokenBriefing")]
      public global::Weldefen.Core.Api.SpokenBriefingData.SpokenBriefingItem SpokenBriefing
      {
         get
         {
            return m_spokenBriefing;
         }
         
         init
         {
            m_spokenBriefing = value;
         }
      }

      public record SpokenBriefingItem
      {
         private readonly global::System.String m_title;
         private readonly global::System.String m_subtitle;
         /// <summary>
         /// Paragraphs keep the server's order, which is the spoken order; the list can be empty.
         /// </summary>
         private readonly global::System.Collections.Generic.List<global::System.String> m_paragraphs;
         /// <summary>
         /// Kept as the raw string from the server; parse it where a time value is needed, since a
         /// malformed value is not rejected here.
         /// </summary>
         private readonly global::System.String m_generatedAt;
         [global::System.Text.Json.Serialization.JsonPropertyName("title")]
         public global::System.String Title
         {
            get
            {
               return m_title;
            }
            
            init
            {
               m_title = value;
            }
         }
         [global::System.Text.Json.Serialization.JsonPropertyName("subtitle")]
         public global::System.String Subtitle
         {
            get
            {
               return m_subtitle;
            }
            
            init
            {
               m_subtitle = value;
            }
         }
         [global::System.Text.Json.Serialization.JsonPropertyName("paragraphs")]
         public global::System.Collections.Generic.List<global::System.String> Paragraphs
         {
            get
            {
               return m_paragraphs;
            }
            
            init
            {
               m_paragraphs = value;
            }
         }
         [global::System.Text.Json.Serialization.JsonPropertyName("generatedAt")]
         public global::System.String GeneratedAt
         {
            get
            {
               return m_generatedAt;
            }
            
            init
            {
               m_generatedAt = value;
            }
         }
      }
   }
}
