// Stand-in for a gamepad on machines that have none (the game pauses while its pad is
// disconnected). When NUCLEON_VIRTUAL_GAMEPAD=1 is set, a virtual game controller is attached to
// the SDL library that MonoGame loads, before the game starts; MonoGame then sees it as player
// one's pad, and the keyboard plays as usual.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Nucleon
{
    public static class GamePadStandIn
    {
        public const string VARIABLE = "NUCLEON_VIRTUAL_GAMEPAD";

        private const string SDL = "libSDL2-2.0.so.0";
        private const uint SDL_INIT_JOYSTICK = 0x200;
        private const uint SDL_INIT_GAMECONTROLLER = 0x2000;
        private const int SDL_JOYSTICK_TYPE_GAMECONTROLLER = 1;
        private const int AXES = 6;
        private const int BUTTONS = 15;

        private static IntPtr m_joystick;

        [DllImport(SDL)] private static extern int SDL_InitSubSystem(uint flags);
        [DllImport(SDL)] private static extern int SDL_NumJoysticks();
        [DllImport(SDL)] private static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(SDL)] private static extern IntPtr SDL_JoystickOpen(int device_index);
        [DllImport(SDL)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [ModuleInitializer]
        internal static void initialize()
        {
            if (Environment.GetEnvironmentVariable(VARIABLE) == "1")
            {
                attach();
            }
        }

        /// <summary>
        /// Attaches the pad unless SDL already has one; a game that shuts SDL down takes it away,
        /// so a later game in the same process attaches it again.
        /// </summary>
        public static void attach()
        {
            SDL_InitSubSystem(SDL_INIT_JOYSTICK | SDL_INIT_GAMECONTROLLER);
            if (SDL_NumJoysticks() == 0)
            {
                m_joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(SDL_JOYSTICK_TYPE_GAMECONTROLLER, AXES, BUTTONS, 0));
            }
        }

        /// <summary>
        /// Presses or releases a button, numbered as SDL's game controller buttons (A is 0, B 1,
        /// Back 4, Start 6, D-pad up 11 and down 12).
        /// </summary>
        public static void set_button(int button, bool is_down)
        {
            SDL_JoystickSetVirtualButton(m_joystick, button, (byte)(is_down ? 1 : 0));
        }
    }
}
