using System;
using System.Collections.Generic;

namespace IXMETRA.AppDefn
{
   /// <summary>
   /// One link from a node to a remote node, in the direction the mode gives.
   /// </summary>
   public class Connection : IConnection
   {
      private readonly NodeMode mode;
      private readonly INode remote;

      public Connection(NodeMode _mode, INode _remote)
      {
         mode = _mode;
         remote = _remote;
      }

      public NodeMode Mode { get { return mode; } }
      public INode Remote { get { return remote; } }
   }

   /// <summary>Lets a component cut a node's links without knowing its type.</summary>
   internal interface INodeLinks
   {
      void DisconnectAll();
   }

   /// <summary>
   /// A typed connection point of a component. Send hands a value to every node this one sends
   /// to; a node that receives passes it to its receive action and then its Internal event.
   /// </summary>
   public class Node<T> : INode, INodeLinks
   {
      private readonly NodeMode mode;
      private readonly IComponent owner;
      private readonly List<Connection> connections = new List<Connection>();
      private Callback<T> receiveAction;

      /// <summary>Raised for each value received, after the receive action.</summary>
      public event Callback<T> Internal;

      public Node(NodeMode _mode, IComponent _owner)
      {
         mode = _mode;
         owner = _owner;
      }

      public NodeMode Mode { get { return mode; } }
      public Type BaseType { get { return typeof(T); } }
      public IComponent Owner { get { return owner; } }

      public int NmrConnection
      {
         get { lock (connections) return connections.Count; }
      }

      public IConnection GetConnection(int i)
      {
         lock (connections) return connections[i];
      }

      public void SetReceiveAction(Callback<T> action)
      {
         receiveAction = action;
      }

      /// <summary>Values sent here go on to <paramref name="remote"/>.</summary>
      public void SendsTo(Node<T> remote)
      {
         AddConnection(NodeMode.Output, remote);
         remote.AddConnection(NodeMode.Input, this);
      }

      /// <summary>Connects both ways: each node's sends reach the other.</summary>
      public void DualConnect(Node<T> remote)
      {
         AddConnection(NodeMode.InOut, remote);
         remote.AddConnection(NodeMode.InOut, this);
      }

      /// <summary>Removes every link between this node and the remote one.</summary>
      public void Disconnect(INode remote)
      {
         lock (connections) connections.RemoveAll(c => c.Remote == remote);
      }

      /// <summary>Removes all links, on both sides.</summary>
      public void DisconnectAll()
      {
         Connection[] all;
         lock (connections)
         {
            all = connections.ToArray();
            connections.Clear();
         }
         foreach (Connection c in all)
         {
            Node<T> remote = c.Remote as Node<T>;
            if (remote != null) remote.Disconnect(this);
         }
      }

      void AddConnection(NodeMode linkMode, INode remote)
      {
         lock (connections)
         {
            foreach (Connection c in connections)
            {
               if (c.Remote == remote && c.Mode == linkMode) return;
            }
            connections.Add(new Connection(linkMode, remote));
         }
      }

      /// <summary>Hands the value to every node this one sends to.</summary>
      public void Send(T value)
      {
         Connection[] all;
         lock (connections) all = connections.ToArray();
         foreach (Connection c in all)
         {
            if (c.Mode == NodeMode.Input) continue;
            Node<T> remote = c.Remote as Node<T>;
            if (remote != null) remote.Receive(value);
         }
      }

      /// <summary>Delivers a value to this node's receive action and Internal event.</summary>
      public void Receive(T value)
      {
         Callback<T> action = receiveAction;
         if (action != null) action(value);
         Callback<T> handler = Internal;
         if (handler != null) handler(value);
      }
   }

   /// <summary>
   /// Base of the processing components: owns typed nodes and is cycled by its thread.
   /// </summary>
   public class Component : IComponent, IDisposable
   {
      /// <summary>
      /// The node bookkeeping, shared with the control and view components that cannot derive
      /// from Component.
      /// </summary>
      public class Implementation
      {
         private readonly int threadID;
         private readonly List<INode> nodes = new List<INode>();

         public Implementation(int _threadID)
         {
            threadID = _threadID;
         }

         public int ThreadID { get { return threadID; } }

         public Node<T> AddNode<T>(NodeMode mode, IComponent owner)
         {
            Node<T> node = new Node<T>(mode, owner);
            AddINode(node);
            return node;
         }

         public void AddINode(INode node)
         {
            lock (nodes)
            {
               if (!nodes.Contains(node)) nodes.Add(node);
            }
         }

         /// <summary>Drops the node and cuts its links.</summary>
         public void RemoveNode(INode node)
         {
            lock (nodes) nodes.Remove(node);
            Cut(node);
         }

         public void RemoveAllNodes()
         {
            INode[] all;
            lock (nodes)
            {
               all = nodes.ToArray();
               nodes.Clear();
            }
            foreach (INode node in all) Cut(node);
         }

         static void Cut(INode node)
         {
            INodeLinks links = node as INodeLinks;
            if (links != null) links.DisconnectAll();
         }
      }

      private readonly Implementation impl;

      public Component(int threadID)
      {
         impl = new Implementation(threadID);
      }

      public virtual int ThreadID { get { return impl.ThreadID; } }

      public Node<T> AddNode<T>(NodeMode mode) { return impl.AddNode<T>(mode, this); }
      public Node<T> AddInputNode<T>() { return AddNode<T>(NodeMode.Input); }
      public Node<T> AddOutputNode<T>() { return AddNode<T>(NodeMode.Output); }
      public Node<T> AddIONode<T>() { return AddNode<T>(NodeMode.InOut); }

      public virtual void AddINode(INode node) { impl.AddINode(node); }
      public virtual void RemoveNode(INode node) { impl.RemoveNode(node); }
      public virtual void RemoveAllNodes() { impl.RemoveAllNodes(); }

      /// <summary>Runs one processing step; the base does nothing.</summary>
      public virtual void Cycle() { }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing)
      {
         if (disposing) RemoveAllNodes();
      }
   }
}
