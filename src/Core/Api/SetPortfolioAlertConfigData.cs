/*
 * Carries the reply of the SetPortfolioAlertConfig operation: a User with its id and
 * PortfolioAlertConfig. Both records keep their values in readonly fields behind init accessors,
 * so a value is set only while the object is built, as System.Text.Json does when it reads the
 * reply.
 */
using System;
using System.Collections.Generic;

namespace Weldefen.Core.Api
{
   public sealed record SetPortfolioAlertConfigData : IOperationData
   {
     /// <summary>
     /// Operations.Name reads this by reflection, and the nameof ties the embedded .graphql file's
     /// name to this property's name.
     /// </summary>
     public static global::System.String OperationName => nameof(
       SetPortfolioAlertConfig);

      /// <summary>
      /// Null when the reply sends null or has no setPortfolioAlertConfig field.
      /// </summary>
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
         /// <summary>
         /// A reply without id leaves this null even though the type says otherwise.
         /// </summary>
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
}
