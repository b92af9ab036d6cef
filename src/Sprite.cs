using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

// NOTE: x => width, y => height

namespace Nucleon
{
	public class Sprite
	{
		private const uint DEFAULT_START_FRAME = 0;
		private const uint DEFAULT_END_FRAME = 0;
		private const bool NO_LOOP = false;

		private static byte default_transparency = 255;

		private float m_scale = 1.0f;                    // scale is the same for height and width to avoid image distortion
		public Vector2 m_scale2 = Vector2.Zero;            // height and width scale for certain sprites
		private Rectangle m_draw_region;
		private Vector3 m_image_position = new Vector3(0.0f, 0.0f, 0.0f);  // front-left most corner of the image
		private Vector3 m_position = new Vector3(0.0f, 0.0f, 0.0f);        // x = center of image, y = center of image, z = vertical height of image
		private Vector3 m_pivot_offset = new Vector3(0.0f, 0.0f, 0.0f);    // values should be in range [0.0f, 1.0f]

		private byte m_transparency_value = default_transparency;

		private Texture2D m_texture = null;

		private Dimension2D m_frame_dimensions;

		private float m_planar_rotation;
		public  float m_width_proportion = 1.0f;
		private float m_capacitor_bar_width;

		public Color sprite_color = new Color((byte)255, (byte)255, (byte)255, default_transparency);

		private Animation.Info m_animation = new Animation.Info(0, 0, false); // start frame, end frame, and sprite cycles back to start frame?

		private float m_frame_counter;
		private uint m_current_frame;

		public Vector3 get_pivot_offset() { return m_pivot_offset; }

		public float Rotation
		{
			get { return m_planar_rotation; }
			set { m_planar_rotation = value; }
		}

		public int Transparency
		{
			get { return m_transparency_value; }
			set { m_transparency_value = (byte)value; }
		}

		// re-calculates the sprite image's top left corner based on the sprite's center
		private void calibrate_image_position()
		{
			m_image_position = m_position - m_pivot_offset;
		}

		// re-calculates the sprite's center position based on the sprite image's top left corner
		private void calibrate_position()
		{
			m_position = m_image_position + m_pivot_offset;
		}

		private struct Dimension2D
		{
			public uint Width;
			public uint Height;
			
			public Dimension2D(uint width, uint height)
			{
				Width = width;
				Height = height;
			}
		}


		// Constructors
		public Sprite()
		{
		}

		public Sprite(ContentManager content_manager, string texture_path_name) : this()
		{
			LoadContent(content_manager, texture_path_name);
		}

		public Sprite(ContentManager content_manager, string texture_path_name, Vector3 position) : this(content_manager, texture_path_name)
		{
			m_position = position;
			m_image_position = position;
		}

		public Sprite(ContentManager content_manager, string texture_path_name, float scale, Vector3 position, Vector3 position_offset) : this(content_manager, texture_path_name, position)
		{
			this.m_scale = scale;
			this.m_pivot_offset = position_offset;

			calibrate_image_position();
		}

		public Sprite(ContentManager content_manager, string texture_path_name, uint frame_width, uint frame_height, float scale, Vector3 position, Vector3 position_offset) : this(content_manager, texture_path_name, scale, position, position_offset)
		{
			set_frame_dimensions(frame_width, frame_height);
		}

		
		// causes the Sprite object to be in a state such as it was when it was first instantiated
		public virtual void reset_data_members()
		{
			m_scale = 1.0f;
			m_scale2 = Vector2.Zero;
			m_draw_region = Rectangle.Empty;
			m_texture = null;

			m_frame_dimensions = new Dimension2D(0, 0);


			m_image_position = new Vector3(0.0f, 0.0f, 0.0f);
			m_position = new Vector3(0.0f, 0.0f, 0.0f);
			m_pivot_offset = new Vector3(0.0f, 0.0f, 0.0f);

			m_transparency_value = default_transparency;


			m_planar_rotation = 0.0f;

			m_capacitor_bar_width = 0.0f;

			m_width_proportion = 1.0f;

			sprite_color = new Color((byte)255, (byte)255, (byte)255, default_transparency);


			Rotation = 0.0f;
			Transparency = default_transparency;


			m_animation = new Animation.Info(0, 0, false); // start frame, end frame, and sprite cycles back to start frame?

			m_frame_counter = 0.0f;
			m_current_frame = 0;
		}

		public virtual void LoadContent(ContentManager content_manager)
		{
		}


		// Methods
		public virtual void LoadContent(ContentManager content_manager, string texture_path_name)
		{
			m_texture = content_manager.Load<Texture2D>(texture_path_name);

			// A frame size set before loading is kept; a zero width or height means one frame
			// fills the whole texture.
			if (m_frame_dimensions.Width == 0)
			{
				m_frame_dimensions.Width = (uint)m_texture.Width;
			}

			if (m_frame_dimensions.Height == 0)
			{
				m_frame_dimensions.Height = (uint)m_texture.Height;
			}

			m_draw_region = new Rectangle(0, 0, (int)m_frame_dimensions.Width, (int)m_frame_dimensions.Height);
		}

		public bool load_frame(uint frame_number)
		{
			// Frames are laid out left to right and wrap into rows; with 64 px frames on a 256 px
			// texture, frame 5 gives x = 320, row 1, so x = 64 and y = frame height.
			int x = (int)(m_frame_dimensions.Width * frame_number);
			int row_number = x / m_texture.Width;

			x = x - (m_texture.Width * row_number);

			// if current row is within texture's bounds
			int y = (row_number * (int)m_frame_dimensions.Height);
			// A frame past the last row leaves the draw region unchanged and returns false.
			if (y < m_texture.Height)
			{
				m_draw_region.X = x;
				m_draw_region.Y = y;
				return true;
			}

			return false;
		}


		public virtual void Update(GameTime game_time)
		{
			animate(game_time);
		}

		public virtual void Draw(Camera.Info camera, SpriteBatch sprite_batch)
		{
			Draw(camera, sprite_batch, Vector2.Zero, new Vector2(1.0f, 1.0f));
		}

		public virtual void Draw(Camera.Info camera, SpriteBatch sprite_batch, Vector2 position_offset, Vector2 parent_scale)
		{
			Color faded_color = sprite_color;

			// Transparency can only lower the color's own alpha, never raise it.
			if (Transparency < faded_color.A)
			{
				faded_color.A = (byte)Transparency;
			}

			// FromNonPremultiplied multiplies RGB by alpha, so the sprite fades as a whole; alpha
			// 128 on white gives RGB of about 128.
			faded_color = Color.FromNonPremultiplied(faded_color.R, faded_color.G, faded_color.B, faded_color.A);

			Draw(camera, sprite_batch, m_texture, faded_color, m_image_position, position_offset, parent_scale, m_scale);
		}

		public void Draw(Camera.Info camera, SpriteBatch sprite_batch, Texture2D texture, Color color, Vector3 image_position, Vector2 position_offset, Vector2 parent_scale, float scale)
		{
			if (m_texture != null)
			{
				Vector2 planar_image_top_left_position = new Vector2(image_position.X, image_position.Y);
				Rectangle source_rectangle = m_draw_region;

				if (m_capacitor_bar_width != 0.0f)
				{
					// A nonzero capacitor bar width replaces the frame width, and the width
					// proportion then scales that result.
					source_rectangle.Width = (int)m_capacitor_bar_width;
				}

				if (m_width_proportion != 1.0f)
				{
					source_rectangle.Width = (int)(source_rectangle.Width * m_width_proportion);
				}

				Vector2 position_adjustment = Vector2.Zero;

				// adjustment to position depending on whether the sprite is rotated
				if (Rotation != 0.0f)
				{
					Vector2 pivot_unit_vector = MathExt.get_vector(Rotation);
					Vector2 orthogonal_unit_vector = MathExt.get_vector(Rotation + MathHelper.PiOver2);
					Vector2 planar_pivot_vector = new Vector2(m_pivot_offset.X, m_pivot_offset.Y);
					// The pivot offset is rotated into the sprite's rotated axes; the difference
					// from the unrotated offset shifts the top-left corner so the sprite turns
					// about its pivot, not its corner.
					Vector2 rotated_pivot_vector = (planar_pivot_vector.X * pivot_unit_vector) + (planar_pivot_vector.Y * orthogonal_unit_vector);
					position_adjustment = planar_pivot_vector - rotated_pivot_vector;
				}

				// The origin is always zero, so rotation is about the top-left corner; the pivot
				// is handled only through the position adjustment above.
				Camera.Draw(camera, sprite_batch, texture, position_offset + parent_scale * (planar_image_top_left_position + position_adjustment),
					source_rectangle, color, Rotation, new Vector2(0.0f, 0.0f), scale  * parent_scale, SpriteEffects.None, 0.0f);
			}
		}


		// causes sprite's animation to occur based on the sprite's current animation state
		private void animate(GameTime game_time)
		{
			// A negative counter is set by reset_animation, so the first update after a reset
			// shows the start frame without advancing.
			if (m_frame_counter < 0.0f)
			{
				m_frame_counter = 0.0f;
			}
			else if (m_animation.get_frame_duration() == 0.0f)
			{
				m_current_frame = m_animation.get_end_frame();
			}
			else
			{
				float elapsed_time_since_last_update = (float)(game_time.ElapsedGameTime.TotalSeconds);
				m_frame_counter += elapsed_time_since_last_update;

				// Long frames can skip several animation frames in one update; 0.25 s elapsed with
				// a 0.1 s duration advances two frames and keeps 0.05 s.
				while (m_frame_counter >= m_animation.get_frame_duration())
				{
					m_frame_counter -= m_animation.get_frame_duration();

					// Without looping the frame stops at the end frame and stays there.
					if ((m_current_frame < m_animation.get_end_frame() || m_animation.loops()))
					{
						m_current_frame++;
					}

					if (m_animation.loops() && (m_current_frame > m_animation.get_end_frame()))
					{
						m_current_frame = m_animation.get_start_frame();
					}
				}
			}

			load_frame(m_current_frame);
		}

		// returns a copy of the sprite's animation
		public Animation.Info get_animation()
		{
			return m_animation;
		}

		// sets the sprite's animation and resets the animation
		public void set_animation(Animation.Info animation)
		{
			m_animation = animation;
			reset_animation();
		}

		public void reset_animation()
		{
			m_frame_counter = -1.0f;

			m_current_frame = m_animation.get_start_frame();

			load_frame(m_current_frame);
		}

		public float get_height()
		{
			return (m_draw_region.Height * m_scale);
		}

		public float get_width()
		{
			return (m_draw_region.Width * m_scale);
		}

		public uint get_frame_width()
		{
			return m_frame_dimensions.Width;
		}

		public uint get_frame_height()
		{
			return m_frame_dimensions.Height;
		}

		public void set_frame_dimensions(uint width, uint height)
		{
			m_draw_region.Width = (int)width;
			m_draw_region.Height = (int)height;
			
			m_frame_dimensions.Width = width;
			m_frame_dimensions.Height = height;
		}

		public float get_scale()
		{
			return m_scale;
		}

		/// <summary>
		/// The offset is first divided by the old scale back to unscaled pixels, then multiplied by
		/// the new one; both steps round to whole pixels. With offset 16 at scale 2 and new scale
		/// 3, it becomes 8 and then 24.
		/// </summary>
		public virtual void set_scale(float s)
		{
			// readjust pivot offset values to accommodate new scale
			m_pivot_offset.X = (int)MathExt.round(m_pivot_offset.X / m_scale);
			m_pivot_offset.Y = (int)MathExt.round(m_pivot_offset.Y / m_scale);
			m_pivot_offset.Z = (int)MathExt.round(m_pivot_offset.Z / m_scale);

			// ensure pivot offset coordinates are integer values
			m_pivot_offset.X = (int)MathExt.round(m_pivot_offset.X * s);
			m_pivot_offset.Y = (int)MathExt.round(m_pivot_offset.Y * s);
			m_pivot_offset.Z = (int)MathExt.round(m_pivot_offset.Z * s);

			// The image position is recalculated from the rescaled offset while the center
			// position is kept.
			calibrate_image_position();

			// The stored scale must change only after the offset is rescaled, since the division
			// above reads the old scale.
			m_scale = s;
		}

		public void set_scale(float x, float y)
		{
			m_scale2 = new Vector2(x, y);
		}

		public void set_texture(Texture2D texture)
		{
			m_texture = texture;
		}

		// provides the sprite's position on the screen in pixels
		public Vector2 get_screen_position()
		{
			// Height is drawn as upward screen movement, so Z is subtracted from Y.
			return new Vector2(m_position.X, m_position.Y - m_position.Z);
		}

		// provides the sprite's position in game world coordinates
		public Vector2 get_planar_position()
		{
			return new Vector2(m_position.X, m_position.Y);
		}

		// provides the (x, y) image coordinates of the top-left corner of the drawing area
		public Vector2 get_planar_image_top_left_position()
		{
			return new Vector2(m_image_position.X, m_image_position.Y);
		}

		// provides the sprite's planar AND height position in game world coordinates
		public Vector3 get_position()
		{
			return m_position;
		}

		// provides the sprite's x position in game world coordinates
		public float get_position_x()
		{
			return m_position.X;
		}


		// provides the sprite's y position in game world coordinates
		public float get_position_y()
		{
			return m_position.Y;
		}


		// provides the sprite's height position in game world coordinates
		public float get_position_z()
		{
			return m_position.Z;
		}
		
		// sets the sprite's planar position in game world coordinates
		public void set_planar_position(Vector2 pos)
		{
			m_position.X = pos.X;
			m_position.Y = pos.Y;

			calibrate_image_position();
		}

		// sets the sprite's planar position in game world coordinates
		public void set_planar_position(float x, float y)
		{
			m_position.X = x;
			m_position.Y = y;

			calibrate_image_position();
		}

		// sets the sprite's planar and height position in game world coordinates
		public void set_position(Vector3 pos)
		{
			m_position = pos;

			calibrate_image_position();
		}

		// sets the sprite's planar and height position in game world coordinates
		public void set_position(float x, float y, float z)
		{
			m_position.X = x;
			m_position.Y = y;
			m_position.Z = z;

			calibrate_image_position();
		}

		// sets the sprite's x position in game world coordinates
		public void set_position_x(float x)
		{
			m_position.X = x;

			calibrate_image_position();
		}


		// sets the sprite's y position in game world coordinates
		public void set_position_y(float y)
		{
			m_position.Y = y;

			calibrate_image_position();
		}


		// sets the sprite's z (height) position in game world coordinates
		public void set_position_z(float z)
		{
			m_position.Z = z;

			calibrate_image_position();
		}

		public void set_position_offset(Vector2 pos_offset)
		{
			m_pivot_offset.X = pos_offset.X;
			m_pivot_offset.Y = pos_offset.Y;

			// Changing the offset keeps the image corner fixed and moves the center, unlike the
			// position setters, which keep the center fixed.
			calibrate_position();
		}

		public void set_position_offset(float x, float y)
		{
			m_pivot_offset.X = x;
			m_pivot_offset.Y = y;

			calibrate_position();
		}

		public void set_position_offset(Vector3 pos_offset)
		{
			m_pivot_offset = pos_offset;

			calibrate_position();
		}

		public void set_position_offset(float x, float y, float z)
		{
			m_pivot_offset.X = x;
			m_pivot_offset.Y = y;
			m_pivot_offset.Z = z;

			calibrate_position();
		}

		public Rectangle get_visible_region()
		{
			int top_left_x = (int)MathExt.round(m_image_position.X);
			int bottom_right_x = top_left_x + (int)MathExt.round((m_draw_region.Width - 1) * m_scale);

			int top_left_y = (int)MathExt.round(m_image_position.Y - m_image_position.Z);
			int bottom_right_y = top_left_y + (int)MathExt.round((m_draw_region.Height - 1) * m_scale);

			int scene_width = Global.get_scene_width();
			int scene_height = Global.get_scene_height();


			// Off screen only when both edges are outside on the same axis; a sprite wider than
			// the scene on both sides still counts as visible.
			if (((top_left_x < 0) || (top_left_x >= scene_width)) && ((bottom_right_x <= 0) || (bottom_right_x > scene_width)) && !((top_left_x < 0) && (bottom_right_x > scene_width)))
			{
				return new Rectangle(0, 0, 0, 0);
			}

			if (((top_left_y < 0) || (top_left_y >= scene_height)) && ((bottom_right_y <= 0) || (bottom_right_y > scene_height)) && !((top_left_y < 0) && (bottom_right_y > scene_height)))
			{
				return new Rectangle(0, 0, 0, 0);
			}

			// The visible region is in source texture pixels, so screen overhangs are divided by
			// the scale before trimming.
			Rectangle visible_region = m_draw_region;

			// the left part of the sprite is out of bounds
			if (top_left_x < 0)
			{
				int x = (int)MathExt.round(-top_left_x / m_scale);
				visible_region.X += x;
				visible_region.Width = visible_region.Width - x;
			}

			// the right part of the sprite is out of bounds
			if (bottom_right_x > scene_width)
			{
				visible_region.Width = visible_region.Width - ((int)MathExt.round((bottom_right_x - scene_width) / m_scale) + 1);
			}

			// the top part of the sprite is out of bounds
			if (top_left_y < 0)
			{
				int y = (int)MathExt.round(-top_left_y / m_scale);
				visible_region.Y += y;
				visible_region.Height = visible_region.Height - y;
			}

			// the bottom part of the sprite is out of bounds
			if (bottom_right_y > scene_height)
			{
				visible_region.Height = visible_region.Height - ((int)MathExt.round((bottom_right_y - scene_height) / m_scale) + 1);
			}

			// the sprite is larger than the screen width
			if ((top_left_x < 0) && (bottom_right_x > scene_width))
			{
				// When both sides overhang, the width is reset to the scene width in texture
				// pixels and replaces the trims above.
				visible_region.Width = (int)MathExt.round(scene_width / m_scale);
			}

			// the sprite is larger than the screen height
			if ((top_left_y < 0) && (bottom_right_y > scene_height))
			{
				visible_region.Height = (int)MathExt.round(scene_height / m_scale);
			}

			return visible_region;
		}

		// indicates whether any part of the sprite lies within the screen
		public bool is_within_window()
		{
			int top_left_x = (int)MathExt.round(m_image_position.X);
			int bottom_right_x = top_left_x + (int)MathExt.round((m_draw_region.Width - 1) * m_scale);

			int top_left_y = (int)MathExt.round(m_image_position.Y - m_image_position.Z);
			int bottom_right_y = top_left_y + (int)MathExt.round((m_draw_region.Height - 1) * m_scale);

			int scene_width = Global.get_scene_width();
			int scene_height = Global.get_scene_height();


			if (((top_left_x < 0) || (top_left_x >= scene_width)) && ((bottom_right_x <= 0) || (bottom_right_x > scene_width)) && !((top_left_x < 0) && (bottom_right_x > scene_width)))
			{
				return false;
			}

			if (((top_left_y < 0) || (top_left_y >= scene_height)) && ((bottom_right_y <= 0) || (bottom_right_y > scene_height)) && !((top_left_y < 0) && (bottom_right_y > scene_height)))
			{
				return false;
			}

			return true;
		}

		// indicates whether the sprite crosses the boundaries of the screen
		public bool crosses_window_boundary()
		{
			int top_left_x = (int)MathExt.round(m_image_position.X);
			int bottom_right_x = top_left_x + (int)MathExt.round((m_draw_region.Width - 1) * m_scale);

			int top_left_y = (int)MathExt.round(m_image_position.Y - m_image_position.Z);
			int bottom_right_y = top_left_y + (int)MathExt.round((m_draw_region.Height - 1) * m_scale);

			int scene_width = Global.get_scene_width();
			int scene_height = Global.get_scene_height();


			// Unlike is_within_window, touching the last pixel row or column counts as crossing.
			if ((top_left_x < 0) || (bottom_right_x >= scene_width))
			{
				return true;
			}

			if ((top_left_y < 0) || (bottom_right_y >= scene_height))
			{
				return true;
			}

			return false;
		}


		// returns whether the parameter sprite intersects (overlaps) this sprite
		public bool intersects(Sprite sprite)
		{
			float planar_img_x_pos = m_image_position.X;
			float planar_img_y_pos = m_image_position.Y - m_image_position.Z;

			float other_planar_img_x_pos = sprite.m_image_position.X;
			float other_planar_img_y_pos = sprite.m_image_position.Y - sprite.m_image_position.Z;

			float relative_x = planar_img_x_pos - other_planar_img_x_pos;
			float relative_x_plus_width = relative_x + (m_draw_region.Width * m_scale);

			float relative_y = planar_img_y_pos - other_planar_img_y_pos;
			float relative_y_plus_height = relative_y + (m_draw_region.Height * m_scale);


			float other_width = sprite.m_draw_region.Width * sprite.m_scale;
			float other_height = sprite.m_draw_region.Height * sprite.m_scale;

			// The X and Y ranges are tested separately; edges that only touch count as
			// overlapping.
			if ((relative_x >= 0.0f && relative_x <= other_width) || (relative_x_plus_width >= 0.0f && relative_x_plus_width <= other_width) || (relative_x < 0.0f && relative_x_plus_width > other_width))
			{
				if ((relative_y >= 0.0f && relative_y <= other_height) || (relative_y_plus_height >= 0.0f && relative_y_plus_height <= other_height) || (relative_y < 0.0f && relative_y_plus_height > other_height))
				{
					return true;
				}
			}

			return false;
		}

		// moves the sprite according to the given movement vector
		public void move(Vector3 move_vector)
		{
			m_position += move_vector;

			calibrate_image_position();
		}

		public void move(Vector2 move_vector)
		{
			m_position += new Vector3(move_vector, 0.0f);

			calibrate_image_position();
		}

		// moves the sprite according to the given movement vector
		public void move(Vector2 move_direction, Vector2 directional_speed)
		{
			// A zero direction leaves the result undefined, since normalizing a zero vector
			// divides by zero.
			move_direction.Normalize();

			Vector2 final_move_vector = move_direction * directional_speed;

			m_position.X += final_move_vector.X;
			m_position.Y += final_move_vector.Y;

			calibrate_image_position();
		}

		public void move(Vector3 move_direction, Vector3 directional_speed)
		{
			Vector2 horizontal_movement = new Vector2(move_direction.X, move_direction.Y);
			// Only a non-zero planar part is normalized; Z is scaled by speed directly.
			horizontal_movement = MathExt.get_normal(ref horizontal_movement);

			Vector3 move_vector = new Vector3(horizontal_movement.X, horizontal_movement.Y, move_direction.Z);

			m_position += move_vector * directional_speed;

			calibrate_image_position();
		}

		public void set_capacitor_bar_width(int width)
		{
			m_capacitor_bar_width = width;
		}

		public void set_color(Color color)
		{
			sprite_color = color;
		}

		public void reset_color()
		{
			sprite_color = new Color((byte)255, (byte)255, (byte)255, default_transparency);
		}

		public bool has_finished_playing_animation()
		{
			return m_current_frame == m_animation.get_end_frame();
		}
	}
}
