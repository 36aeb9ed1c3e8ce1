/*
 * A ScriptableObject asset describing one location. InGameMenu shows it as a card, and LoadLevel
 * compares its bundleName with the active scene name before loading it.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace MetaversePack.Runtime
{
	[System.Serializable]
	[CreateAssetMenu(fileName = "InfoSede", menuName = "ScriptableObjects/InfoSede", order = 4)]
	public class InfoSede : ScriptableObject
	{
		public enum MetaverseSceneType
		{
			HubWorld,
			Sede,
			Metaclass
		}

		/// <summary>
		/// FormerlySerializedAs loads values saved under the earlier field name into bundleName.
		/// </summary>
		[Tooltip("Solo se il livello è inserito in un package")]
		[FormerlySerializedAs("packageName")]
		public string bundleName;
		[Tooltip("Solo se il livello non è in un package")]
		public int sceneIndex;
		public string nomeSede;
		public string indirizzoSede;
		public Sprite thumbnail;
		public Sprite logo;

		/// <summary>
		/// Leaves sceneIndex unchanged.
		/// </summary>
		public void Init(string _bundleName, string _nomeSede, string _indirizzo, Sprite _thumbnail = null, Sprite _logo = null)
		{
			bundleName = _bundleName;
			nomeSede = _nomeSede;
			indirizzoSede = _indirizzo;
			thumbnail = _thumbnail;
			logo = _logo;
		}
	}
}
