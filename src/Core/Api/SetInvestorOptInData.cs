/*
 * Carries the reply of the SetInvestorOptIn operation: one boolean read from the setInvestorOptIn
 * JSON field, false when the reply leaves it out.
 */
using System;
using System.Collections.Generic;

namespace Weldefen.Core.Api
{
   public sealed record SetInvestorOptInData : IOperationData
   {
     /// <summary>
     /// Operations.Name reads this by reflection to find SetInvestorOptIn.graphql, so renaming the
     /// property renames the operation.
     /// </summary>
     public static global::System.String OperationName => nameof(
       SetInvestorOptIn);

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
}
