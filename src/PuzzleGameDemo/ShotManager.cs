/*
 * Runs a fixed pool of 768 Shot objects that act as projectiles and visual effects against
 * crystals. Each Add method claims the slot at index ActiveParticles, resets it with Shot.Init,
 * sets its motion, fade, shrink, tile and hit-effect fields, then increments the count. If the
 * pool is full, the request is dropped. Tick runs through the shared Scheduler: it moves and ages
 * live shots, runs each shot's effect delegate, applies crystal proximity and hit effects, and
 * swaps finished shots out of the live range. DrawParticles, hooked to AdHocDraw, copies each live
 * shot's state onto its SpriteTile.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sample;

namespace PuzzleGameDemo
{
	/// <summary>
	/// A shot's per-frame effect.
	/// </summary>
	public delegate void delegateAction();

	public class ShotManager : Node
	{
		#region Properties
		
		/// <summary>
		/// Pool of every Shot, filled once in the constructor; in this class its entries are
		/// afterwards only reordered by the swap in Tick.
		/// </summary>
		public List<Shot> Particles;
		/// <summary>
		/// Number of live shots, which occupy indices 0 to ActiveParticles-1. Index ActiveParticles
		/// is the next slot an Add method claims. Each Add increments it, and each shot that ends
		/// in Tick decrements it.
		/// </summary>
		public int ActiveParticles;
		public VertexData[] VertexDataArray;
		/// <summary>
		/// Pool size: 96 * 8 = 768 shots.
		/// </summary>
		private int max_particles
		{
			get
			{
				return 96 * 8;
			}
		}
		#endregion
 
		#region Init
 
		/// <summary>
		/// Builds all 768 Shot objects up front, each loading its own tiled sprite, so firing
		/// reuses objects instead of allocating. Tick is scheduled with a zero interval, and
		/// DrawParticles is attached to this node's AdHocDraw.
		/// </summary>
		public ShotManager()
		{
			Particles = new List<Shot>();
			for (int i=0; i<max_particles; i++) {
				Particles.Add(new Shot(this));
			}
			Scheduler.Instance.Schedule(this, Tick, 0.0f, false);
			this.AdHocDraw+=DrawParticles;
		}
		#endregion
 
		#region Ticking
		
		/// <summary>
		/// Makes two passes over the live range. The first moves and ages every shot. The second
		/// decides which shots end this tick and compacts the pool.
		/// </summary>
		public void Tick(float dt)
		{
			// Fraction of the pool in use, from 0 to 1. It is used below to age shots faster when
			// the pool is busy.
			var flap = (float)(ActiveParticles) / (float)(Particles.Count);
			
			//move
			for( int i=0;i<ActiveParticles;i++){
				// ActiveParticles is re-read on every iteration, so shots spawned by an effect
				// delegate during this loop, such as smoke from Smook, are also moved in the same
				// tick.
				var p = Particles[i];
				p.position += p.velocity / 1;
				// Every Add method sets friction to One, so this leaves velocity unchanged; the
				// homing effects overwrite velocity anyway.
				p.velocity *= p.friction;
				// updating particle time, simple
				p.time += dt;
				// This second increment scales aging with pool occupancy. With 384 of 768 slots
				// live, flap is 0.5 and time grows by 1.5 * dt per tick, so lifetimes shorten
				// under load.
				p.time += dt * flap;
				p.size += p.size_delta;
				// Color fades by color_delta each tick; once alpha drops below zero, the check
				// below ends the shot.
				p.color -= p.color_delta;
				if(p.effect != null){
					// The effect runs after the position update, so any velocity it sets first
					// moves the shot on the next tick.
					p.effect();
				}
				if(p.color.A < 0){
					p.time = p.lifetime;
				}
			}
			
			//clean-up
			for (int i=0; i<ActiveParticles; i++) {
				var p = Particles[i];
				// Shrinking shots end once either size axis reaches zero. For example,
				// AddParticle's size_delta of -1/24 with scale 1 ends the shot after about 24
				// ticks.
				if((p.size.X<=0)||(p.size.Y<=0)){
					p.time = p.lifetime;
				}
				
				if(p.crystal != null){
					// Within 140 units of a crystal whose Life is above 0, the crystal's KaihiFlag
					// is set. This happens on every tick the shot stays near, before the hit test.
					var vec = (p.crystal.Sprite.Position - p.position).Length();
					if((vec < 140)&&(p.crystal.Life > 0)){
						p.crystal.KaihiFlag = true;
					}
				}
				
				if(p.crystal != null){
					
					// Hit test: within 40 units of a crystal whose Life is above 0, the shot ends
					// at once and applies the effect chosen by its burst code.
					if(((p.crystal.Sprite.Position - p.position).Length() < 40)&&(p.crystal.Life > 0)){
						p.time = p.lifetime;
						// burst codes come from the Add methods: 0 Shot, 1 Laser, 2 Bom, 3
						// Paralysis, 4 Gatling, 5 Miss, 6 Photon, 7 Torpedo, 8 BigShot. The Init
						// default of -1 matches no case, so such a shot ends on contact with no
						// damage or effect.
						switch(p.burst){
						case 0:
							Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(7, p.position, Vector2.UnitY * 0f, Support.Color(255,255,255,128), 9.0f, 2);
							Support.SoundSystem.Instance.Play("se_expl.wav");
							p.crystal.AddLife(-60);
							break;
						case 1:
							Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(2, p.position, Vector2.UnitY * 0f, Support.Color(255,255,255,128), 3.0f, 1);
							p.crystal.AddLife(-9);
							break;
						case 2:
							// Case 2 spawns its visual from this same pool, so that visual is
							// dropped if the pool is full at this moment.
							this.AddParticleBomEf(p.position, Vector2.UnitY * 0f, Support.Color(255,255,255,255), 7.0f);
							Support.SoundSystem.Instance.Play("bom35.wav");
							p.crystal.AddLife(-100);
							break;
						case 3:
							Support.SoundSystem.Instance.Play("se_kid.wav");
							// Paralysis does no Life damage; it only sets the crystal's Para flag.
							p.crystal.Para = true;
							break;
						case 4:
							Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(7, p.position, Vector2.UnitY * 0f, Support.Color(255,255,255,128), 6.0f, 1);
							Support.SoundSystem.Instance.Play("se_expl.wav");
							p.crystal.AddLife(-12);
							break;
						case 5:
							this.AddParticleFlash(p.position, Vector2.UnitY * 0f, Support.Color(200,200,200,255), 13.0f);
							Support.SoundSystem.Instance.Play("se_expl.wav");
							p.crystal.AddLife(-30);
							break;
						case 6:
							this.AddParticleFlash(p.position, Vector2.UnitY * 0f, Support.Color(200,200,250,255), 18.0f);
							Support.SoundSystem.Instance.Play("se_expl.wav");
							p.crystal.AddLife(-35);
							break;
						case 7:
							this.AddParticleStageEf(p.position, Vector2.UnitY * 0f, Support.Color(200,200,200,255), 13.0f);
							Support.SoundSystem.Instance.Play("se_expl.wav");
							p.crystal.AddLife(-80);
							break;
						case 8:
							Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(7, p.position, Vector2.UnitY * 0f, Support.Color(155,155,255,228), 10.0f, 2);
							Support.SoundSystem.Instance.Play("se_expl.wav");
							p.crystal.AddLife(-70);
							break;
						}
					}
				}
				
				// A finished shot hides its sprite, zeroes its quad and detaches it from the node.
				// Init re-attaches it on reuse, because Visible false marks a detached sprite.
				if(p.time >= p.lifetime){
					p.st.Quad.S = Vector2.Zero;
					p.st.Visible = false;
					p.st.Scale = Vector2.One;
					p.node.RemoveChild(p.st, true);
				}
				if(p.time < p.lifetime)
					continue;
 
				// dead particle, put in end, replace currenct dead one with ending alive ons one
				Particles[i] = Particles[ActiveParticles - 1];
				Particles[ActiveParticles - 1] = p;
				
				ActiveParticles--;
				// Re-examines slot i, which now holds the shot swapped in from the end.
				i--;
			}
		}
		#endregion
 
		#region Drawing		

		/// <summary>
		/// Pushes each live shot's tile, blend, rotation, color, position and scale onto its
		/// SpriteTile. Animation frames advance here once per draw call, not in Tick.
		/// </summary>
		public void DrawParticles()
		{
			for (int i=0; i<ActiveParticles; i++) {
				var p = Particles[i];
				int tile = p.tile;
				// With anm frames, the shown tile cycles through tile, tile+1, ..., tile+anm-1.
				// With anm 1 it always shows tile itself.
				if(p.anm > 0){
					tile = tile + p.anmNow;
					p.anmNow ++;
					if(p.anmNow >= p.anm){
						p.anmNow = 0;
					}
				}
				
				p.st.BlendMode = p.blend;
				// Maps a linear tile number onto the 8-column, 10-row sheet, with rows counted
				// from the opposite end. Tile 67 gives column 3, row 9 - 8 = 1; tile 0 gives
				// column 0, row 9.
				p.st.TileIndex2D = new Sce.PlayStation.HighLevel.GameEngine2D.Base.Vector2i((int)(tile % 8), 9 - (int)(tile / 8));
				p.st.Rotation = Support.AddArrow(p.rotation, 1);
				p.st.Color = p.color;
				p.st.Position = p.position;
				p.st.Scale = p.size;
			}
		}
		
		#endregion
		
		/// <summary>
		/// Spawns count plain particles through AddParticle. Each is offset from position by a
		/// random vector scaled by jitter and gets velocity plus a random vector times a random
		/// float times 10. Particles that do not fit in the pool are skipped silently.
		/// </summary>
		public void AddParticlesBurst(int count, Vector2 position, Vector2 velocity, Vector4 color, float jitter = 0f, float scale_multiplier = 1f)
		{
			for( int i = 0; i < count; i++ )
			{
				var p = position + Game.Instance.Random.NextVector2() * jitter;
				var v = velocity + Game.Instance.Random.NextVector2() * Game.Instance.Random.NextFloat() * 10;
 
				AddParticle(p, v, color, scale_multiplier);
			}
		}
		
		/// <summary>
		/// Places each particle a random fraction of velocity away from position. Its velocity is
		/// velocity plus velocity rotated by a random angle derived from spread.
		/// </summary>
		public void AddParticlesCone(int count, Vector2 position, Vector2 velocity, Vector4 color, float spread, float scale_multiplier = 1f)
		{
			for(int i = 0 ; i < count ; i++)
			{
				var p = position + velocity * Game.Instance.Random.NextFloat();
				var v = velocity + velocity.Rotate((Game.Instance.Random.NextSignedFloat() * spread) + (spread * 0.5f));
 
				AddParticle(p, v, color, scale_multiplier);
			}
		}
		
		/// <summary>
		/// Explosion visual used by hit case 2 in Tick.
		/// </summary>
		public void AddParticleBomEf(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
		{
			// A full pool drops the request without error. Every Add method below starts with this
			// same check, then claims slot ActiveParticles, calls Init and increments the count.
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.rotation = Game.Instance.Random.Next() % 10;
				p.color = color;
				p.time = 0;
				// Lifetime is 18.5. At scale 7, as used by hit case 2, size shrinks by 0.09375 per
				// tick and reaches zero after about 75 ticks unless fading or time end it first.
				p.lifetime = 37.0f / 2.0f;
				p.color_delta = Support.Color(1, 1, 1, 5);
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(-0.09375f);
				p.gravity = 0;
				p.tile = 67;
				// With anm 1 the drawn tile stays at 67 while the frame counter still runs.
				p.anm = 1;
				p.effect = p.RandomRotation;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Visual used by hit case 7; with size_delta -0.25 it shrinks quickly.
		/// </summary>
		public void AddParticleStageEf(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.rotation = Game.Instance.Random.Next() % 10;
				p.color = color;
				p.time = 0;
				p.lifetime = 3.5f;
				p.color_delta = Support.Color(1, 1, 1, 5);
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(-0.25f);
				p.gravity = 0;
				p.tile = 3;
				p.effect = p.RandomRotation;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Plain spark used by AddParticlesBurst and AddParticlesCone. Its rotation follows
		/// velocity, it fades and shrinks, and it animates through 8 tiles starting at tile 8.
		/// </summary>
		public void AddParticle(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.rotation = Support.GetArrow(velocity, Vector2.Zero);
				p.color = color;
				p.time = 0;
				p.lifetime = 1.5f;
				p.color_delta = Support.Color(1, 1, 1, 7);
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(-0.041666668f);
				p.gravity = 0;
				p.tile = 8;
				p.anm = 8;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Same as AddParticle, but with tile 17 and no animation.
		/// </summary>
		public void AddParticleLight(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.rotation = Support.GetArrow(velocity, Vector2.Zero);
				p.color = color;
				p.time = 0;
				p.lifetime = 1.5f;
				p.color_delta = Support.Color(1, 1, 1, 7);
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(-0.041666668f);
				p.gravity = 0;
				p.tile = 17;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Damaging shot aimed at a crystal. It neither shrinks nor fades, so it ends on a hit or
		/// when time reaches lifetime 5. Uses additive blend and hit code 0.
		/// </summary>
		public void AddParticleShot(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.rotation = Support.GetArrow(velocity, Vector2.Zero);
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.blend = BlendMode.Additive;
				p.crystal = crystal;
				p.time = 0;
				p.tile = 7;
				p.lifetime = 5;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(0.0f);
				p.burst = 0;
				p.gravity = 0;

				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Like AddParticleShot, but with tile 1 and hit code 8.
		/// </summary>
		public void AddParticleBigShot(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.rotation = Support.GetArrow(velocity, Vector2.Zero);
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.blend = BlendMode.Additive;
				p.crystal = crystal;
				p.time = 0;
				p.tile = 1;
				p.lifetime = 5;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(0.0f);
				p.burst = 8;
				p.gravity = 0;

				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Like AddParticleShot, but with tile 31, lifetime 4 and hit code 4.
		/// </summary>
		public void AddParticleGatling(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.rotation = Support.GetArrow(velocity, Vector2.Zero);
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.blend = BlendMode.Additive;
				p.crystal = crystal;
				p.time = 0;
				p.tile = 31;
				p.lifetime = 4;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(0.0f);
				p.burst = 4;
				p.gravity = 0;

				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Visual with 3 animation frames from tile 24. It fades and shrinks while its rotation
		/// jitters each tick.
		/// </summary>
		public void AddParticleParalysisEf(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.rotation = Game.Instance.Random.Next() % 10;
				p.color = color;
				p.time = 0;
				p.lifetime = 12.5f;
				p.color_delta = Support.Color(1, 1, 1, 5);
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(-0.09375f);
				p.gravity = 0;
				p.tile = 24;
				p.anm = 3;
				p.effect = p.RandomRotation;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Paralysis shot with hit code 3 and lifetime 10; it animates 3 frames from tile 24 and
		/// its rotation jitters each tick.
		/// </summary>
		public void AddParticleParalysis(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.rotation = Support.GetArrow(velocity, Vector2.Zero);
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.crystal = crystal;
				p.anm = 3;
				p.time = 0;
				p.tile = 24;
				p.lifetime = 10;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(0.0f);
				p.burst = 3;
				p.effect = p.RandomRotation;
				p.gravity = 0;

				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Bomb shot with hit code 2 and lifetime 20; its rotation jitters each tick.
		/// </summary>
		public void AddParticleBom(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.rotation = Support.GetArrow(velocity, Vector2.Zero);
				p.friction = Vector2.One;
				p.color = color;
				p.crystal = crystal;
				p.time = 0;
				p.tile = 28;
				p.lifetime = 20;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(0.0f);
				p.burst = 2;
				p.effect = p.RandomRotation;
				p.gravity = 0;

				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Visual used by hit cases 5 and 6. Init leaves crystal null, so this shot never triggers
		/// proximity or hit effects.
		/// </summary>
		public void AddParticleFlash(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.rotation = Support.GetArrow(velocity, Vector2.Zero);
				p.friction = Vector2.One;
				p.color = color;
				p.time = 0;
				p.tile = 16;
				p.lifetime = 12;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(-0.3f);
				p.burst = -1;

				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Homing missile. Its Smook effect emits smoke, steers toward the crystal and rebuilds
		/// velocity each tick, so the velocity passed in only sets the first move and the starting
		/// rotation.
		/// </summary>
		public void AddParticleMiss(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.effect = p.Smook;
				p.crystal = crystal;
				p.time = 0;
				p.tile = 4;
				p.anm = 2;
				p.lifetime = 5;
				p.rotation = Support.GetArrow(velocity, Vector2.Zero);
				// Offsets the heading from the velocity direction by a step from -5 to 4, for
				// nonnegative Random.Next() values.
				p.rotation = p.rotation + Game.Instance.Random.Next() % 10f -5f;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(0f);
				p.burst = 5;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Takes a rotation instead of a velocity. Velocity stays zero from Init for the first
		/// tick, until Smook2 builds it from rotation.
		/// </summary>
		public void AddParticleTorpedo(Vector2 position, float rotation, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.friction = Vector2.One;
				p.color = color;
				p.effect = p.Smook2;
				p.crystal = crystal;
				p.time = 0;
				p.tile = 32;
				p.anm = 2;
				p.lifetime = 5;
				p.rotation = rotation;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(0f);
				p.burst = 7;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Photon shot with hit code 6; its Photon effect controls steering, pauses and trail
		/// puffs.
		/// </summary>
		public void AddParticlePhoton(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.effect = p.Photon;
				p.crystal = crystal;
				p.time = 0;
				p.tile = 18;
				p.anm = 2;
				p.lifetime = 5;
				p.rotation = Support.GetArrow(velocity, Vector2.Zero);
				p.rotation = p.rotation + Game.Instance.Random.Next() % 10f -5f;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(0f);
				p.burst = 6;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Laser shot with lifetime 1 and hit code 1.
		/// </summary>
		public void AddParticleLaser(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.crystal = crystal;
				p.time = 0;
				p.lifetime = 1;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(0f);
				p.gravity = 0.0001f;
				p.burst = 1;
				p.rotation = Support.GetArrow(velocity, Vector2.Zero);
				p.tile = 0;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Smoke puff spawned by Smook and Smook2. It uses normal blending, grows by 0.05 per tick
		/// and fades by color_delta. Its tile is a random one from 72 to 79 for nonnegative
		/// Random.Next() values.
		/// </summary>
		public void AddParticleSmook(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.color_delta = Support.Color(1, 1, 1, 2);
				p.crystal = crystal;
				p.time = 0;
				p.blend = BlendMode.Normal;
				p.lifetime = 20;
				p.size = Vector2.One * scale_multiplier / 2f;
				p.size_delta = new Vector2(0.05f);
				p.rotation = Game.Instance.Random.Next() % 10;
				p.tile = 72 + Game.Instance.Random.Next() % 8;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Trail puff spawned by Photon; it shrinks slowly by 0.01 per tick and fades.
		/// </summary>
		public void AddParticlePhotonEf(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.color_delta = Support.Color(1, 1, 1, 2);
				p.crystal = crystal;
				p.time = 0;
				p.lifetime = 20;
				p.size = Vector2.One * scale_multiplier / 2f;
				p.size_delta = new Vector2(-0.01f);
				p.rotation = Game.Instance.Random.Next() % 10;
				p.tile = 19;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Expanding ring that grows by 0.6 per tick and fades through the alpha of color_delta.
		/// </summary>
		public void AddParticleShield(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.blend = BlendMode.Normal;
				p.color_delta = Support.Color(0, 0, 0, 8);
				p.time = 0;
				p.lifetime = 5.2f;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(0.6f);
				p.gravity = 0.0001f;
				p.burst = -1;
				p.tile = 64;
				p.rotation = 0;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Shrinks by 0.5 per tick, so a scale of 10 ends after 20 ticks unless fading or time end
		/// it first.
		/// </summary>
		public void AddParticleCall(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.color_delta = Support.Color(0, 0, 0, 7);
				p.time = 0;
				p.lifetime = 10;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(-0.5f);
				p.gravity = 0.0001f;
				p.burst = -1;
				p.tile = 6;
				p.rotation = 0;
				
				ActiveParticles++;
			}
		}
		
		/// <summary>
		/// Brief flash with lifetime 0.2 that grows by 0.5 per tick.
		/// </summary>
		public void AddParticleRepair(Vector2 position, Vector2 velocity, Vector4 color, float scale_multiplier, Crystal crystal)
		{
			if (ActiveParticles >= Particles.Count) {
				return;
			}
			else
			{
				//get an available slot
				var p = Particles[ActiveParticles];
				//init
				p.Init();
				p.position = position;
				p.velocity = velocity;
				p.friction = Vector2.One;
				p.color = color;
				p.color_delta = Support.Color(0, 0, 0, 7);
				p.time = 0;
				p.lifetime = 0.2f;
				p.size = Vector2.One * scale_multiplier;
				p.size_delta = new Vector2(0.5f);
				p.gravity = 0.0001f;
				p.burst = -1;
				p.tile = 2;
				p.rotation = 0;
				
				ActiveParticles++;
			}
		}
		
		public struct VertexData
		{
		
			public Vector2 position;
			public Vector2 uv;
			public Vector4 color;
		
		}
		
		/// <summary>
		/// One pooled sprite plus its simulation state. Init and the Add methods write its fields;
		/// Tick and DrawParticles read them.
		/// </summary>
		public class Shot
		{
			/// <summary>
			/// Owner node that the sprite is added to in Init and removed from when the shot ends.
			/// </summary>
			public Node node;
 			public BlendMode blend;
			public Vector2 position;
			public Vector2 velocity;
			public Vector2 friction;
			public Vector4 color;
			public Vector4 color_delta;
			public float time;
			public float lifetime;
			public Vector2 size;
			public Vector2 size_delta;
			public float gravity;
			public float rotation;
			/// <summary>
			/// Hit-effect code for Tick's switch; -1 selects no effect.
			/// </summary>
			public int burst;
			public int tile;
			/// <summary>
			/// Number of animation frames, where 0 disables animation; anmNow is the current frame
			/// offset, advanced in DrawParticles.
			/// </summary>
			public int anm;
			public delegateAction effect;
			/// <summary>
			/// Countdown the trail effects use to space out the puffs they spawn.
			/// </summary>
			public int interCount;
			public int anmNow;
			public Crystal crystal;
			public SampleSprite sprite;
			/// <summary>
			/// Each Shot owns its own SpriteTile from the 8 by 10 sheet.
			/// </summary>
			public SpriteTile st;
			
			/// <summary>
			/// The sprite starts hidden and unattached. Init treats Visible false as the sign that
			/// it must add the sprite to node.
			/// </summary>
			public Shot(Node n)
			{
				st = Support.TiledSpriteFromFile("/Application/assets/shot.png", 8, 10);
				st.BlendMode = BlendMode.Normal;
				st.CenterSprite();
				st.Visible = false;
				
				node = n;
				burst = -1;
			}
			
			/// <summary>
			/// Resets a reused slot to defaults. color is not reset, and each Add method sets it.
			/// </summary>
			public void Init()
			{
				anm = 0;
				anmNow = 0;
				// Attaches the sprite only when it is detached, so it is never added twice.
				if(st.Visible == false){
					node.AddChild(st);
				}
				st.Visible = true;
				// Restores the quad size that was zeroed when the shot last ended.
				st.Quad.S = new Vector2(32, 32);
				position = Vector2.Zero;
				velocity = Vector2.Zero;
				friction = Vector2.One;
				blend = BlendMode.Additive;
				color_delta = Support.Color(0,0,0,0);
				crystal = null;
				time = 0;
				lifetime = 1;
				size = Vector2.One;
				size_delta = new Vector2(0.0f,0.0f);
				gravity = 0;
				burst = -1;
				rotation = 0;
				tile = 0;
				effect = null;
				interCount = 0;
			}
			
			/// <summary>
			/// Missile behavior run every tick. It spawns a smoke puff paced by interCount and
			/// drifting opposite to the shot, turns rotation toward a crystal that still has Life
			/// using Support.Sabun with rate 0.1, then sets velocity from rotation with speed
			/// argument 10.
			/// </summary>
			public void Smook() {
				// interCount starts at 0 after Init, so the first puff comes on the second tick.
				// After that it resets to 5 and counts down to -1, so puffs come every 6 ticks.
				if(interCount < 0){
					Game.Instance.Board.ShotManager.AddParticleSmook(
						this.position + Game.Instance.Random.NextVector2() * 2f,
						-this.velocity / 10f,
						Support.Color(192, 192, 220, 155),
						1f,
						null
					);
					interCount = 5;
				}
				interCount--;
				if((crystal != null) && (crystal.Life > 0)){
					rotation += Support.Sabun(rotation, Support.GetArrow(crystal.Sprite.Position, position), 0.1f);
				}
				this.velocity = Support.AddArrow(this.rotation, 10);
			}
			
			/// <summary>
			/// Torpedo variant: puffs at double scale every 7 ticks and steers more slowly, only
			/// while time is below 0.9. After that it flies straight with speed argument 5.
			/// </summary>
			public void Smook2() {
				if(interCount < 0){
					Game.Instance.Board.ShotManager.AddParticleSmook(
						this.position + Game.Instance.Random.NextVector2() * 2f,
						-this.velocity / 10f,
						Support.Color(192, 192, 220, 155),
						2f,
						null
					);
					interCount = 6;
				}
				interCount--;
				if((crystal != null) && (crystal.Life > 0) && (time < 0.9f)){
					rotation += Support.Sabun(rotation, Support.GetArrow(crystal.Sprite.Position, position), 0.06f);
				}
				this.velocity = Support.AddArrow(this.rotation, 5);
			}
			
			/// <summary>
			/// Emits PhotonEf puffs every 6 ticks and steers only after time passes 0.1. It stands
			/// still while time is between 0.1 and 0.5 and moves with speed argument 12 otherwise.
			/// </summary>
			public void Photon() {
				if(interCount < 0){
					Game.Instance.Board.ShotManager.AddParticlePhotonEf(
						this.position + Game.Instance.Random.NextVector2() * 2f,
						-this.velocity / 10f,
						Support.Color(192, 192, 220, 155),
						2f,
						null
					);
					interCount = 5;
				}
				interCount--;
				if((crystal != null) && (crystal.Life > 0) && (time > 0.1f)){
					rotation += Support.Sabun(rotation, Support.GetArrow(crystal.Sprite.Position, position), 0.1f);
				}
				if(time < 0.1f || time > 0.5f){
					this.velocity = Support.AddArrow(this.rotation, 12);
				}else{
					this.velocity = Vector2.Zero;
				}
			}
			
			/// <summary>
			/// Adds a step of Random.Next() % 10f - 5f, which is -5 to 4 for nonnegative Next()
			/// values.
			/// </summary>
			public void RandomRotation() {
				this.rotation = this.rotation + Game.Instance.Random.Next() % 10f -5f;
			}
		}
		

	}
}
