// Stand-in for UnityEngine.Input and KeyCode: the keys and mouse buttons that Runtime/InputDriver.cs presses and releases from its
// "Key" and "Drag" lines (GetKeyDown/GetMouseButtonDown for the frame a key goes down, GetKey while it is held, GetKeyUp for the frame
// it comes up; the mouse buttons are the keys Mouse0..Mouse2) and the mouse position it moves (the screen's centre until it moves).
using System.Collections.Generic;

namespace UnityEngine
{
  public enum KeyCode
  {
    None = 0,
    Backspace = 8,
    Tab = 9,
    Clear = 12,
    Return = 13,
    Pause = 19,
    Escape = 27,
    Space = 32,
    Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
    A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
    N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
    Delete = 127,
    KeypadEnter = 271,
    UpArrow = 273,
    DownArrow = 274,
    RightArrow = 275,
    LeftArrow = 276,
    Insert = 277,
    Home = 278,
    End = 279,
    PageUp = 280,
    PageDown = 281,
    F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
    RightShift = 303,
    LeftShift = 304,
    RightControl = 305,
    LeftControl = 306,
    RightAlt = 307,
    LeftAlt = 308,
    RightCommand = 309,
    LeftCommand = 310,
    Mouse0 = 323,
    Mouse1 = 324,
    Mouse2 = 325,
  }

  public static class Input
  {
    private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
    private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
    private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
    private static Vector3? pointer;

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
    public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    public static Vector3 mousePosition
    {
      get => pointer ?? new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
      internal set => pointer = value;
    }

    /// <summary>A key (or mouse button) goes down: GetKeyDown holds until the next frame begins, GetKey until it is released.</summary>
    internal static void Press(KeyCode key)
    {
      if (held.Add(key)) down.Add(key);
    }

    /// <summary>A held key comes up: GetKeyUp holds until the next frame begins.</summary>
    internal static void Release(KeyCode key)
    {
      if (held.Remove(key)) up.Add(key);
    }

    /// <summary>A new frame begins: the keys that went down or came up in the last one are only held or idle now.</summary>
    internal static void BeginFrame()
    {
      down.Clear();
      up.Clear();
    }

    internal static void Reset()
    {
      held.Clear();
      BeginFrame();
      pointer = null;
    }
  }
}
