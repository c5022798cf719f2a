using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace War.Hotfix
{
	/// <summary>
	/// Binding handlers for track types that the built-in table of War.Battle.BattleTracksBinding
	/// does not hold; a table made after Register uses them too.
	/// </summary>
	public static class BattleTracksBinding
	{
		public delegate void BindingHandler(PlayableDirector director, PlayableBinding binding, War.Battle.EpisodeAction action);

		private static readonly Dictionary<Type, BindingHandler> handlers = new Dictionary<Type, BindingHandler>();

		public static void Register(Type trackType, BindingHandler handler)
		{
			handlers[trackType] = handler;
		}

		public static Dictionary<Type, BindingHandler> GetAllBindings()
		{
			return handlers;
		}
	}
}
