/*
 * Holds the stats and weapon list of a ship type and plays one weapon's attack, one frame per
 * call. The caller passes the attacking crystal, the target by ref and an index into WpnNo; Action
 * spawns particles through Game.Instance.Board.ShotManager and plays sounds only when Game.SeFlag
 * is set. An attack is finished when Action sets the ref target to null, which happens once
 * AttackCount passes that weapon's limit. InterCount spaces the shots, AttackCount measures the
 * attack's length and InterCount2 spaces status particles. Init zeroes all three; weapons that act
 * on AttackCount == 0 skip that first-frame step if a counter is left mid-attack.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
    /// <summary>
    /// 兵器
    /// </summary>
    public enum Weapon
    {
        /// <summary>
        /// Members take implicit values 0 to 15 in declaration order, so inserting one shifts the
        /// number of every member after it.
        /// </summary>
        GATLING, CANNON, BIGCANNON, LASER, REPAIR, SHIELD, MLASER, MISSILE,
        TORPEDO, KAITEN, PHOTON, BOM, AIRCRAFT, PARALYSIS, KAMIKAZE, BOOST,
    }

    /// <summary>
    /// 船の種類
    /// </summary>
    public class Ship
    {

        /// <summary>
        /// 船の名前
        /// </summary>
        public string Name;
        /// <summary>
        /// コメント
        /// </summary>
        public string Comment;
        /// <summary>
        /// 船の種類
        /// </summary>
        public int Type;
        /// <summary>
        /// 体力
        /// </summary>
        public int Life;
        /// <summary>
        /// ターン
        /// </summary>
        public int Trun;
        /// <summary>
        /// 船番号
        /// </summary>
        public int No;
        /// <summary>
        /// 描画インターバル
        /// </summary>
        public int InterCount;
        /// <summary>
        /// 描画インターバル
        /// </summary>
        public int InterCount2;
        /// <summary>
        /// 攻撃カウント
        /// </summary>
        public int AttackCount;
        /// <summary>
        /// 抱合時の攻撃力
        /// </summary>
        public int Kane;
        /// <summary>
        /// 装甲値
        /// </summary>
        public int Armor;
        /// <summary>
        /// ロック
        /// </summary>
        public bool Lock;
        /// <summary>
        /// ロック
        /// </summary>
        public bool TrialLock;
        /// <summary>
        /// 兵器リスト
        /// </summary>
        public List<Weapon> WpnNo;

        /// <summary>
        /// 対象の座標
        /// </summary>
        Vector2 tpoint;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Ship()
        {
            // Defaults for a new ship type: 10 turns, 1000 life, 100 for Kane, no armor, locked,
            // and no weapons until AddAttack is called.
            Trun = 10;
            Life = 1000;
            Kane = 100;
            Armor = 0;
            Lock = true;
            WpnNo = new List<Weapon>();
        }

        /// <summary>
        /// 兵器を追加
        /// </summary>
        /// <param name="no"></param>
        public void AddAttack(Weapon no)
        {
            // Duplicates are kept and order matters, because Action picks the weapon by its index
            // in this list.
            WpnNo.Add(no);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Init()
        {
            // Only the counters are reset; the stats and the weapon list are kept.
            InterCount = 0;
            InterCount2 = 0;
            AttackCount = 0;
        }


        /// <summary>
        /// 攻撃パーティクル
        /// </summary>
        /// <param name="crystal"></param>
        public void Action(Crystal crystal, ref Crystal TagetCrystal, int no)
        {

            // With InterCount2 at 0, the first particle appears on the second frame and then every
            // 21 frames, since the counter is set to 20 and must drop below zero. Para and Shield
            // share this counter, so with both flags set it drops by two each frame.
            if (crystal.Para == true)
            {
                if (InterCount2 < 0)
                {
                    Game.Instance.Board.ShotManager.AddParticleParalysisEf(crystal.Sprite.Position + Game.Instance.Random.NextVector2() * 40.0f, Vector2.Zero, Support.Color(222, 222, 220, 196), 3.0f);
                    InterCount2 = 20;
                }
                InterCount2--;
            }

            //盾の特殊能力
            if (crystal.Shield == true)
            {
                if (InterCount2 < 0)
                {
                    Game.Instance.Board.ShotManager.AddParticleShield(crystal.Sprite.Position, Vector2.Zero, Support.Color(222, 222, 220, 196), 3.0f, crystal);
                    InterCount2 = 20;
                }
                InterCount2--;
            }

            // The status particles above still play while there is no target; only the weapon step
            // is skipped.
            if (TagetCrystal == null)
            {
                return;
            }
            // With no weapons the target is cleared at once, so the caller sees the attack as
            // finished. Otherwise no must be a valid index into WpnNo.
            if (WpnNo.Count == 0)
            {
                TagetCrystal = null;
                return;
            }

            Vector2 norm;
            switch (WpnNo[no])
            {

                //チェインガン
                case Weapon.GATLING:

                    // Fires only on frames 11 to 29 of each 30-frame cycle. Within those frames
                    // InterCount is reset to 3 and must fall below zero again, so there is a shot
                    // every 4 frames.
                    if (InterCount < 0 && AttackCount % 30 > 10)
                    {
                        if (Game.SeFlag)
                        {
                            Support.SoundSystem.Instance.Play("gun00.wav");
                        }
                        // The aim point gets a random offset from NextVector2(16.0f), so the shots
                        // spread around the target instead of hitting one spot.
                        norm = TagetCrystal.Sprite.Position + Game.Instance.Random.NextVector2(16.0f) - crystal.Sprite.Position;
                        norm = norm.Normalize();
                        // Speed is 12 plus Next() % 7, so 12 to 18 along the normalized aim.
                        Game.Instance.Board.ShotManager.AddParticleGatling(crystal.Sprite.Position + Game.Instance.Random.NextVector2(16.0f), norm * (Game.Instance.Random.Next() % 7 + 12.0f), Support.Color(192, 192, 220, 196), 1.0f, TagetCrystal);
                        InterCount = 3;
                    }
                    // The check runs before the increment, so from AttackCount 0 the attack lasts
                    // 102 frames (0 to 101) before the target is cleared.
                    if (AttackCount > 100)
                    {
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    InterCount--;
                    break;

                //ガン
                case Weapon.CANNON:

                    // Shot every 21 frames (InterCount reset to 20, then counted below zero), at
                    // speed 7 to 11 and with a tighter aim offset of 6.
                    if (InterCount < 0)
                    {
                        if (Game.SeFlag)
                        {
                            Support.SoundSystem.Instance.Play("tai.wav");
                        }
                        norm = TagetCrystal.Sprite.Position + Game.Instance.Random.NextVector2(6.0f) - crystal.Sprite.Position;
                        norm = norm.Normalize();
                        Game.Instance.Board.ShotManager.AddParticleShot(crystal.Sprite.Position + Game.Instance.Random.NextVector2(16.0f), norm * (Game.Instance.Random.Next() % 5 + 7.0f), Support.Color(192, 192, 220, 196), 1.0f, TagetCrystal);
                        InterCount = 20;
                    }
                    if (AttackCount > 100)
                    {
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    InterCount--;
                    break;

                //ビックガン
                case Weapon.BIGCANNON:

                    // Like CANNON but every 22 frames and at speed 9 to 13.
                    if (InterCount < 0)
                    {
                        if (Game.SeFlag)
                        {
                            Support.SoundSystem.Instance.Play("tai.wav");
                        }
                        norm = TagetCrystal.Sprite.Position + Game.Instance.Random.NextVector2(16.0f) - crystal.Sprite.Position;
                        norm = norm.Normalize();
                        Game.Instance.Board.ShotManager.AddParticleBigShot(crystal.Sprite.Position + Game.Instance.Random.NextVector2(16.0f), norm * (Game.Instance.Random.Next() % 5 + 9.0f), Support.Color(192, 192, 220, 196), 1.0F, TagetCrystal);
                        InterCount = 21;
                    }
                    if (AttackCount > 100)
                    {
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    InterCount--;
                    break;

                //レーザー
                case Weapon.LASER:

                    // The aim point is taken only on the first frame and stored in tpoint, so the
                    // beam keeps its direction even if the target moves.
                    if (AttackCount == 0)
                    {
                        if (Game.SeFlag)
                            Support.SoundSystem.Instance.Play("se_ray.wav");
                        tpoint = TagetCrystal.Sprite.Position;
                    }
                    norm = tpoint - crystal.Sprite.Position;
                    norm = norm.Normalize();
                    // One laser particle is added every frame, with no InterCount spacing, at a
                    // fixed speed of 32.
                    Game.Instance.Board.ShotManager.AddParticleLaser(crystal.Sprite.Position, norm * 32.0f, Support.Color(192, 192, 220, 96), 1.0f, TagetCrystal);
                    // The attack lasts 62 frames (AttackCount 0 to 61).
                    if (AttackCount > 60)
                    {
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    break;

                //リペア
                case Weapon.REPAIR:

                    if (AttackCount == 0 && Game.SeFlag)
                    {
                        Support.SoundSystem.Instance.Play("se_tame.wav");
                    }
                    // A repair particle lands at a random spot near the target every 6 frames.
                    if (InterCount < 0)
                    {
                        Game.Instance.Board.ShotManager.AddParticleRepair(TagetCrystal.Sprite.Position + Game.Instance.Random.NextVector2() * 60.0f, Vector2.Zero, Support.Color(192, 192, 220, 155), 1.0f, TagetCrystal);
                        InterCount = 5;
                    }
                    InterCount--;
                    // The 200 life is added once, when AttackCount reaches 31 on the 32nd frame,
                    // and then the attack ends.
                    if (AttackCount > 30)
                    {
                        TagetCrystal.AddLife(200);
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    break;

                //シールド
                case Weapon.SHIELD:

                    if (AttackCount == 0 && Game.SeFlag)
                    {
                        Support.SoundSystem.Instance.Play("power.wav");
                    }
                    AttackCount++;
                    // The shield is given to the target at once, and the attack ends on the same
                    // frame.
                    TagetCrystal.Shield = true;
                    AttackCount = 0;
                    TagetCrystal = null;
                    break;


                //レーザー
                case Weapon.MLASER:
                    Vector2i pos;
                    pos = Game.Instance.Board.GetTilePosition(TagetCrystal);

                    // Steps down the target's column. The row is (AttackCount / 20) % 3 and the
                    // index is row * BoardSize.X + pos.X. For example, AttackCount 45 gives 45 /
                    // 20 = 2, so row 2. The board must therefore have at least 3 rows.
                    Crystal crs = Game.Instance.Board.Crystals[((AttackCount / 20) % 3) * Game.Instance.Board.BoardSize.X + pos.X];

                    // Every 20 frames the sound replays and tpoint moves to that row's crystal.
                    // Each particle is passed crs, the current row's crystal, not the original
                    // target.
                    if (AttackCount % 20 == 0)
                    {
                        if (Game.SeFlag)
                            Support.SoundSystem.Instance.Play("se_ray.wav");
                        tpoint = crs.Sprite.Position;
                    }
                    norm = tpoint - crystal.Sprite.Position;
                    norm = norm.Normalize();
                    Game.Instance.Board.ShotManager.AddParticleLaser(crystal.Sprite.Position, norm * 32.0f, Support.Color(192, 192, 220, 96), 1.0f, crs);
                    // Uses >= here, so the attack covers AttackCount 0 to 90. The rows run 0, 1,
                    // 2, 0, 1 in 20-frame steps.
                    if (AttackCount >= 90)
                    {
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    break;
                //ミサイル
                case Weapon.MISSILE:

                    if (InterCount < 0)
                    {
                        if (Game.SeFlag)
                        {
                            Support.SoundSystem.Instance.Play("se_miss.wav");
                        }

                        norm = TagetCrystal.Sprite.Position + Game.Instance.Random.NextVector2(16.0f) - crystal.Sprite.Position;
                        norm = norm.Normalize();
                        // Speed is 5 or 6 (Next() % 2 + 5), with a shot every 19 frames.
                        Game.Instance.Board.ShotManager.AddParticleMiss(crystal.Sprite.Position, norm * ((Game.Instance.Random.Next() % 2) + 5), Support.Color(0xff, 0xff, 0xff, 255), 1.0f, TagetCrystal);
                        InterCount = 18;
                        
                    }
                    // The attack lasts 82 frames, so from Init the shots leave on frames 1, 20,
                    // 39, 58 and 77.
                    if (AttackCount > 80)
                    {
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    InterCount--;
                    break;
                //魚雷
                case Weapon.TORPEDO:

                    if (InterCount < 0)
                    {
                        if (Game.SeFlag)
                        {
                            Support.SoundSystem.Instance.Play("se_miss.wav");
                        }
                        // Adds two torpedoes, passing 0 and 180 as the second argument. The
                        // computed norm is not passed to AddParticleTorpedo.
                        for (int i = 0; i < 2; i++)
                        {
                            norm = TagetCrystal.Sprite.Position + Game.Instance.Random.NextVector2(16.0f) - crystal.Sprite.Position;
                            norm = norm.Normalize();
                            Game.Instance.Board.ShotManager.AddParticleTorpedo(crystal.Sprite.Position, i * 180, Support.Color(0xff, 0xff, 0xff, 255), 1.0f, TagetCrystal);
                        }
                        // Starting from Init, the first volley leaves on frame 1. The 65-frame
                        // wait outlasts the 57-frame attack, so there is one volley per attack.
                        InterCount = 65;
                    }
                    if (AttackCount > 55)
                    {
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    InterCount--;
                    break;
                //回転魚雷
                case Weapon.KAITEN:

                    if (InterCount < 0)
                    {
                        if (Game.SeFlag)
                        {
                            Support.SoundSystem.Instance.Play("se_miss.wav");
                        }
                        norm = TagetCrystal.Sprite.Position + Game.Instance.Random.NextVector2(16.0f) - crystal.Sprite.Position;
                        norm = norm.Normalize();
                        // One torpedo with 180 as the second argument, every 46 frames. Over the
                        // 102-frame attack, starting from Init, that is frames 1, 47 and 93.
                        Game.Instance.Board.ShotManager.AddParticleTorpedo(crystal.Sprite.Position, 180, Support.Color(0xff, 0xff, 0xff, 255), 1.0f, TagetCrystal);
                        InterCount = 45;
                    }
                    if (AttackCount > 100)
                    {
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    InterCount--;
                    break;
                //フォトン
                case Weapon.PHOTON:

                    if (InterCount < 0)
                    {
                        if (Game.SeFlag)
                        {
                            Support.SoundSystem.Instance.Play("noise08.wav");
                        }
                        norm = TagetCrystal.Sprite.Position + Game.Instance.Random.NextVector2(16.0f) - crystal.Sprite.Position;
                        norm = norm.Normalize();
                        // Speed is 5 or 6, with a shot every 26 frames over a 102-frame attack.
                        Game.Instance.Board.ShotManager.AddParticlePhoton(crystal.Sprite.Position, norm * ((Game.Instance.Random.Next() % 2) + 5), Support.Color(0xff, 0xff, 0xff, 255), 1.0f, TagetCrystal);
                        InterCount = 25;
                    }
                    if (AttackCount > 100)
                    {
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    InterCount--;
                    break;

                //爆弾
                case Weapon.BOM:

                    // Fires once, on the second frame (AttackCount == 1), at every board crystal
                    // whose Type differs from the attacker's, whatever TagetCrystal is.
                    if (AttackCount == 1)
                    {
                        if (Game.SeFlag)
                        {
                            Support.SoundSystem.Instance.Play("ShotB11.wav");
                        }
                        foreach (Crystal crisp in Game.Instance.Board.Crystals)
                        {
                            if (crisp.Type != crystal.Type)
                            {
                                norm = crisp.Sprite.Position - crystal.Sprite.Position;
                                norm = norm.Normalize();
                                Game.Instance.Board.ShotManager.AddParticleBom(crystal.Sprite.Position, norm * 4.0f, Support.Color(0xff, 0xff, 0xff, 255), 1.0f, crisp);
                            }
                        }
                    }
                    // The attack ends after 7 frames (AttackCount 0 to 6).
                    if (AttackCount >= 6)
                    {
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    break;
                //後続艦攻撃
                case Weapon.AIRCRAFT:

                    if (AttackCount == 0 && Game.SeFlag)
                    {
                        Support.SoundSystem.Instance.Play("warp02.wav");
                    }
                    if (InterCount < 0)
                    {
                        // A call particle is added near the target every 6 frames until the change
                        // below.
                        Game.Instance.Board.ShotManager.AddParticleCall(TagetCrystal.Sprite.Position + Game.Instance.Random.NextVector2() * 40.0f, Vector2.Zero, Support.Color(192, 192, 220, 155), 5.0f, TagetCrystal);
                        InterCount = 5;
                    }
                    InterCount--;
                    if (AttackCount > 30)
                    {
                        // After 32 frames the target is converted. It gets the ship at Board.Ship
                        // index 1, and RandomizeType is called with the attacker's Type and 1.
                        TagetCrystal.Ship = Board.Ship[1];
                        TagetCrystal.RandomizeType(crystal.Type, 1);
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    break;
                //パラシス
                case Weapon.PARALYSIS:

                    if (InterCount < 0)
                    {
                        if (Game.SeFlag)
                        {
                            Support.SoundSystem.Instance.Play("ShotB11.wav");
                        }

                        norm = TagetCrystal.Sprite.Position + Game.Instance.Random.NextVector2(16.0f) - crystal.Sprite.Position;
                        norm = norm.Normalize();
                        // Spawned from near the attacker, at speed 7 to 11, with a shot every 51
                        // frames.
                        Game.Instance.Board.ShotManager.AddParticleParalysis(crystal.Sprite.Position + Game.Instance.Random.NextVector2(6.0f), norm * (Game.Instance.Random.Next() % 5 + 7.0f), Support.Color(192, 192, 220, 196), 1.0f, TagetCrystal);
                        InterCount = 50;
                    }
                    if (AttackCount > 100)
                    {
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    InterCount--;
                    break;

                //特攻機
                case Weapon.KAMIKAZE:

                    if (AttackCount == 0 && Game.SeFlag)
                    {
                        Support.SoundSystem.Instance.Play("eco00.wav");
                    }

                    // Each frame the attacker moves 1/40 of the remaining distance toward the
                    // target, so the gap shrinks by the factor 39/40. After 51 frames about 0.275
                    // of the first distance is left.
                    crystal.Sprite.Position = crystal.Sprite.Position + ((TagetCrystal.Sprite.Position - crystal.Sprite.Position) / 40);

                    // Seven burst particles at the attacker's position every frame, with zero
                    // velocity.
                    Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(
                        7,
                        crystal.Sprite.Position,
                        (Vector2.UnitY) * 0.0f,
                        Support.Color(255, 20, 20, 128),
                        6.0f,
                        1.0f);
                    if (AttackCount > 50)
                    {
                        // On the 52nd frame the attacker takes -5500 life and the target -400.
                        crystal.AddLife(-5500);
                        TagetCrystal.AddLife(-400);
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;


                    break;

                //ブーストファイター
                case Weapon.BOOST:

                    // Plays the same burst as KAMIKAZE but does not move the attacker, and it does
                    // not damage the attacker.
                    if (AttackCount == 0  && Game.SeFlag)
                    {
                        Support.SoundSystem.Instance.Play("eco00.wav");
                    }

                    Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(
                        7,
                        crystal.Sprite.Position,
                        (Vector2.UnitY) * 0.0f,
                        Support.Color(255, 20, 20, 128),
                        6.0f,
                        1.0f);
                    if (AttackCount > 50)
                    {
                        // Only the target is hurt, by 400, on the 52nd frame.
                        TagetCrystal.AddLife(-400);
                        AttackCount = 0;
                        TagetCrystal = null;
                    }
                    AttackCount++;
                    break;
            }
        }
    }
}
