/*
 * Animates one dropped harvest item. setMathData fixes an 8-digit random string whose digit pairs
 * drive every random choice, and init attaches the item to its HarvestAnime parent and registers
 * it there. addEvent places and launches the item. Each UpdateFrame step then applies decaying
 * speed, gravity, ground bounces and wall reflection. Once the sweeper passes the item or
 * goRecovery is called, it flies toward DestPos until close, then hides itself and unregisters.
 * endEvent plays a sound and destroys the item. setMathData must run before addEvent, which reads
 * both the random string and grvFrame.
 */
using UnityEngine;
using System;
using Utility.Server;
using Models;

namespace C
{
	public class HarvestDupItem : drataLorSceneBehaviour {
		GameObject ParentObj;
		HarvestAnime ParentClass;

		GameObject Sweeper;
		GameObject DestPos;
		bool isRare;
		
		public float groundY;
		double ang;
		public float spdX,spdY;
		float grvRate;
		float grv;
		float grvFrame;
		bool RecoveryFlag;
		bool hopFlag;

		double DestinationX;
		double DestinationY;

		public float addDPosX;
		public float addDPosY;

		/// <summary>
		/// Placeholder value for the destination fields until recovery computes real offsets.
		/// </summary>
		private int INIT_PARAM = 9999;

		double toRadian;

		bool RecoveryStart;
		int wait;

		public string randomStr = string.Empty;

		// Use this for initialization
		public void setMathData( float grvf , double rag ) {
			// grvFrame is the gravity added per frame, and toRadian converts the degree angles
			// from addEvent into radians.
			grvFrame = grvf;
			toRadian = rag;

			// The upper bound of Random.Range is exclusive for ints, so this always gives 8
			// digits, and indexes 0 to 7 are valid.
			randomStr = UnityEngine.Random.Range( 10000000 , 99999999 ).ToString();
		}

		public int getRandomValue( int ind1 , int ind2 , int maxVal ) {
			// Joins two digits into a number from 0 to 99, then takes it modulo maxVal+1. For
			// example, with "47213589", getRandomValue(0,1,20) gives 47 % 21 = 5.
			return int.Parse( string.Format( "{0}{1}" , randomStr[ind1] , randomStr[ind2] ) ) % ( maxVal + 1 );
		}

		/// <summary>
		/// ParentObj must carry a HarvestAnime, since its walls, scale and event list are used
		/// later.
		/// </summary>
		public void init( GameObject parent , GameObject sw , GameObject destPos , bool rareFlag ) {
			ParentObj = parent;

			transform.parent = parent.transform;
			transform.localScale = Vector3.one;
			transform.localPosition = Vector3.zero;

			DestPos = destPos;
			Sweeper = sw;

			ParentObj = parent;
			ParentClass = ParentObj.GetComponent<HarvestAnime>();
			isRare = rareFlag;

			RecoveryFlag = false;
			hopFlag = false;

			RecoveryStart = false;

			DestinationX = INIT_PARAM;
			DestinationY = INIT_PARAM;
			addDPosX = INIT_PARAM;
			addDPosY = INIT_PARAM;

			// The "rareEffect" child is shown only for rare items.
			transform.Find( "rareEffect" ).gameObject.SetActive( isRare );

			// Registers with HarvestAnime; rmEvent later removes the item again.
			ParentClass.addEventTarget( gameObject );

		}

		// Request
		AssetBundleRequestManager<Material> abRequest { get; set; }
		/// <summary>
		/// The sprite is swapped only when the material loads; a null bundle info or material keeps
		/// the current image.
		/// </summary>
		public void loadImage( AssetBundleInfoStructure abInfo , string spName ) {
			if ( abInfo == null ) return;
			
			abRequest = new AssetBundleRequestManager<Material>( abInfo );
			abRequest.SetCallback( delegate( Material material ) {
				
				if ( material == null ) return;

				GameObject dotImage = transform.FindChild("item/img").gameObject;
				
				SetUISprite( dotImage , material , abInfo , spName );
				
				return;
			});
			StartCoroutine( abRequest.Load() );
		}

		public void addEvent( Vector3 startPos , float gY ){
			
			// Uses the same digits 0 and 1 as the x offset below. With a value of 5, plusY is
			// (5-10)*0.5 = -2.5 and x is -5.
			float plusY = (  getRandomValue(0,1,20) - 10 ) * 0.5f;

			gameObject.transform.position = startPos;

			Vector3 pos = gameObject.transform.localPosition;

			pos.x = getRandomValue(0,1,20) - 10;
			// Starts 60 to 70 units above the start point.
			pos.y = getRandomValue(2,3,10) + 60;

			// Ties depth to the ground offset so items with different ground lines layer
			// differently.
			pos.z += plusY * 0.1f;

			gameObject.transform.localPosition = pos;

			// Each item's ground line varies by up to 5 units either way.
			groundY = gY + plusY;

			// Rare items launch at 250 to 290 degrees with a fixed speed of 15 and half the
			// gravity rate.
			if( isRare ) {
				ang = getRandomValue(4,5,40) + 250;
				spdX = spdY = 15f;
				grvRate = 0.125f;
			} else {
				// Normal items launch at 225 to 315 degrees with a speed of 10 to 35.
				ang = getRandomValue(4,5,90) + 225;
				spdX = spdY = getRandomValue(6,7,25) + 10f;
				grvRate = 0.25f;
			}

			grv = 0;
			// Scales the per-frame gravity by the rate, so rare items fall at half the normal
			// rate.
			grvFrame *= grvRate;

			
			gameObject.SetActive( true );
		}

		void rmEvent(){
			gameObject.SetActive( false );
			ParentClass.removeEventTarget( gameObject );
		}

		/// <summary>
		/// Rare items always play SE086; normal items play SE085 only when the parent's
		/// sePlaychecker allows it.
		/// </summary>
		public void endEvent(){

			if ( isRare ) {
				SoundManager.Instance.PlaySE( "SE086" );
			} else if ( ParentClass.sePlaychecker()) {
				SoundManager.Instance.PlaySE( "SE085" );
			}

			Destroy( gameObject );
		}

		/// <summary>
		/// Starts recovery with no wait once the item is no more than 0.1 world units left of the
		/// sweeper.
		/// </summary>
		public void SwPosChecker(){
			if ( !RecoveryStart ) {
				float xx = gameObject.transform.position.x - Sweeper.transform.position.x;
				if ( xx > -0.1f ) {
					goRecovery( 0 );
				}
			}
		}

		public void SpdUpdate(){
			if ( !RecoveryFlag ) {
				grv += grvFrame;
				spdX *= 0.96f;
				spdY *= 0.96f;

				if ( !isRare ) {
					if ( spdX < 1 && spdX > -1 ) {
						spdX = 0;
						RecoveryFlag = true;
					}
				}
			}
		}

		/// <summary>
		/// Repeated calls are ignored once recovery has started; the wait delays movement by that
		/// many frames.
		/// </summary>
		public void goRecovery( int _wait ){
			if ( !RecoveryStart ) {
				wait = _wait;

				grv = 0;
				spdX = 14;
				spdY = 14;
				RecoveryStart = true;
				RecoveryFlag = true;
			}
		}

		/// <summary>
		/// Returns true only for a stopped normal item, which keeps it parked until the sweeper
		/// triggers recovery.
		/// </summary>
		public bool zeroChecker(){

			if ( spdX == 0 && !isRare ) {
				return true;
			}

			if ( !RecoveryStart ){
				Vector3 pos = gameObject.transform.localPosition;

				// At a wall the item is put back 1 unit inside and its horizontal speed is
				// reversed with a 10% loss.
				if ( pos.x < ParentClass.WallL ) {
					pos.x = ParentClass.WallL + 1f;
					gameObject.transform.localPosition = pos;
					spdX *= -0.9f;
					return false;
				}

				if ( pos.x > ParentClass.WallR ) {
					pos.x = ParentClass.WallR - 1f;
					gameObject.transform.localPosition = pos;
					spdX *= -0.9f;
					return false;
				}
			}
			return false;
		}

		public void UpdateFrame () {

			SwPosChecker();

			if ( zeroChecker() ) {
				return;
			}

			// The wait from goRecovery counts down here before any movement happens.
			if ( wait > 0 ) {
				wait--;
				return;
			}

			Vector3 pos = gameObject.transform.localPosition;
			SpdUpdate();

			if ( !RecoveryStart ) {
				// Moves by subtracting the polar components. At 270 degrees, cos is 0 and sin is
				// -1, so y rises by spdY minus grv, and growing gravity turns the rise into a
				// fall.
				pos.x -= getXAngle();
				pos.y -= getYAngle();

				if ( pos.y < groundY ) {
					pos.y = groundY;
					grv = 0;

					// Rare items get spdY reset to 14 on every ground contact, so they keep
					// hopping.
					if ( isRare ) {
						spdY = 14;
						
						if ( !hopFlag ) {
							hopFlag = true;
						}

					} else {
						// Normal items halve their vertical speed on landing, and every landing
						// also cuts horizontal speed to a quarter.
						spdY *= 0.5f;
					}

					spdX *= 0.25f;
				}
			} else {
				// Dividing the world-space gap by RootScale gives the offset to DestPos in local
				// units.
				DestinationX = ( gameObject.transform.position.x - DestPos.transform.position.x ) / ParentClass.RootScale;
				DestinationY = ( gameObject.transform.position.y - DestPos.transform.position.y ) / ParentClass.RootScale;

				// Atan2 already returns radians, so the getXRad and getYRad helpers are used
				// directly, without toRadian.
				ang = Math.Atan2( DestinationY,DestinationX );

				addDPosX = getXRad(ang);
				addDPosY = getYRad(ang);

				// Arrival is judged by the sum of the two offsets lying strictly between -10 and
				// 10. For example, offsets of (4, 3) sum to 7 and count as arrived.
				double sum = DestinationX + DestinationY;

				if ( sum < 10 && sum > -10  ) {
					rmEvent();
					return;
				}

				DestinationX -= addDPosX;
				DestinationY -= addDPosY;

				pos.x -= addDPosX;
				pos.y -= addDPosY;
			}

			gameObject.transform.localPosition = pos;
		}

		/// <summary>
		/// The launch angle is in degrees and is converted with toRadian here.
		/// </summary>
		public float getXAngle() {
			return getXRad( ang * toRadian );
		}

		public float getXRad( double rag ) {
			return spdX * (float)Math.Cos( System.Convert.ToDouble( rag ) );
		}

		public float getYAngle() {
			return getYRad( ang * toRadian );
		}

		/// <summary>
		/// Gravity is added only to the vertical component.
		/// </summary>
		public float getYRad( double rag ) {
			return spdY * (float)Math.Sin( System.Convert.ToDouble( rag ) ) + grv;
		}
	}
}
