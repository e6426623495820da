using Mimenia.SDK.Database;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Idle;
using Mimenia.SDK.SceneManagement;
using Mimenia.SDK.Serialization.Bank;
using UnityEngine;

public class DebugHotkeys : MonoBehaviour {
}
