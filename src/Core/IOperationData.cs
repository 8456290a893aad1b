namespace Weldefen.Core;

/// <summary>
/// A GraphQL operation's data type, which names its operation.
/// </summary>
public interface IOperationData { static abstract string OperationName { get; } }
