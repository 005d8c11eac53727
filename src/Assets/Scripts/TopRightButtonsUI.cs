using UnityEngine;

// Панель кнопок в правом верхнем углу. GameUI прячет её на время боя.
public class TopRightButtonsUI : MonoBehaviour
{
}
