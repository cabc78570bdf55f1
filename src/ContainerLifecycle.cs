namespace SortEverythingIntoChests
{
    partial class ContainerLifecycle
    {
        /// <summary>
        /// Find the piece on the container's object, true only when a player placed it
        /// </summary>
        static bool TryGetValidOwningPiece(ZNetView nview, out Piece piece)
        {
            piece = nview.GetComponent<Piece>();
            return piece != null && piece.IsPlacedByPlayer();
        }
    }
}
