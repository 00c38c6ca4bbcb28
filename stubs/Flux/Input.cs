// Stands in for the Flux engine's mouse input of the GL view (GLMouse, EMouse).
using System;
using System.Collections.Generic;
using Flux.API;

namespace Flux
{
	[Flags]
	public enum EMouse { LeftDown = 1, LeftUp = 2, LeftDblClk = 4, Move = 8, RButtonDown = 16, RButtonUp = 32, Right = RButtonDown | RButtonUp, LeftAllAndMove = LeftDown | LeftUp | LeftDblClk | Move }

	public static class GLMouse
	{
		static readonly Dictionary<Action<EMouse>, EMouse> sHandlers = new();

		public static Point2 Pos2D { get; internal set; }
		public static void Register(Action<EMouse> handler, EMouse mask) => sHandlers[handler] = mask;
		public static void Unregister(Action<EMouse> handler) => sHandlers.Remove(handler);
	}
}
