/*
 * Declares the four positions a bubble can hold in a run.
 */
namespace Weldefen.Controls {
    public enum BubbleRun { Only, First, Middle, Last }
}
