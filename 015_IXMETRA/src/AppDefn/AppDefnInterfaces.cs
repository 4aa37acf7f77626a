/*
 * Declares contracts for drawable boxes, for components that hold nodes and can be cycled, and for
 * typed nodes. A node's connections are reached by a count and an index, and each connection
 * points at a remote node with its own mode.
 */
using System;
using System.Drawing;

namespace IXMETRA.AppDefn
{
    /// <summary>Callback - to call when DataReady</summary>
    public delegate void Callback<T>(T t);

    /// <summary>Box has artistic content</summary>
    public interface IArtist
    {
        bool NeedsCalculation { get; }
        Size ViewSize { get; }
        /// <summary>
        /// Receives the graphics context and the space available, and returns a Size.
        /// </summary>
        System.Drawing.Size Calculate(Graphics g, Size available);
        void Draw(Graphics g);
        void DrawThumbnail(Graphics g, Rectangle rect);
    }

    public interface IComponent
    {
        int ThreadID { get; }
        /// <summary>
        /// Nodes are added one at a time but can be removed singly or all together.
        /// </summary>
        void AddINode(INode node);
        void RemoveNode(INode node);
        void RemoveAllNodes();
        void Cycle();
    }

    public interface IConnection
    {
        NodeMode Mode { get; }
        INode Remote { get; }
    }

    public interface IControlContainingArtist
    {
        void SetControlPositionsFromDrawingOrigin(int x, int y);
    }

    public interface INode
    {
        NodeMode Mode { get; }
        Type BaseType { get; }
        int NmrConnection { get; }
        /// <summary>
        /// Indexed accessor paired with the count in NmrConnection.
        /// </summary>
        IConnection GetConnection(int i);
    }

    public enum NodeMode
    {
        /// <summary>
        /// InOut is a third mode alongside Input and Output, not a combination flag.
        /// </summary>
        Input, Output, InOut
    }

}
