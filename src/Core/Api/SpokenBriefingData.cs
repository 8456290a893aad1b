/*
 * Carries the reply of the SpokenBriefing operation: one item with a title, subtitle, paragraphs
 * and generation time. The outer record holds the item behind an init-only property. The nested
 * SpokenBriefingItem keeps every value in a readonly field, so values are set only while the
 * object is built, which System.Text.Json does when it reads the reply.
 */
using System;
using System.Collections.Generic;

namespace Weldefen.Core.Api
{
   public sealed record SpokenBriefingData : IOperationData
   {
     /// <summary>
     /// Operations.Name reads this by reflection to load SpokenBriefing.graphql from the assembly's
     /// resources.
     /// </summary>
     public static global::System.String OperationName => nameof(
       SpokenBriefing);

      /// <summary>
      /// Declared non-nullable, yet a reply without spokenBriefing leaves it null, since the init
      /// accessor is then never called.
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
         /// Only the reference is readonly; the list keeps the JSON array's order and can still be
         /// changed by whoever holds it.
         /// </summary>
         private readonly global::System.Collections.Generic.List<global::System.String> m_paragraphs;
         /// <summary>
         /// Kept as the raw text of the reply; nothing here parses it into a date.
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
