/*
 * Keeps the current key bindings in a static field and loads or saves them through the controls
 * file. Init reads a header string, the controller version, then the data block with its own
 * version. If the file is missing or unreadable, Init falls back to a copy of the bindings stored
 * on the DefaultControls prefab. SaveCurrent writes the same layout back. UserControlsData holds
 * the bindings and reads either the current layout or an older version-4 layout that lacks the
 * direction keys and chargeOnRDC.
 */
using System.IO;
using System;
using UnityEngine;


public static class UserControlsController
{
	const	string						HEADER							= "Controls";
	const	ushort						VERSION							= 0;
	
	public static UserControlsData currentConfig;
	/// <summary>
	/// Copies the prefab's data so that later edits to currentConfig leave the object held by the
	/// prefab component unchanged.
	/// </summary>
	public static void LoadDefault() { currentConfig = new UserControlsData(DefaultData); }
	public static UserControlsData DefaultData
	{
		get
		{
            // Loads the prefab on every access and returns the component's own data object, not a
            // copy.
            GameObject obj = Resources.Load<GameObject>("Prefabs/Data/DefaultControls");
			return obj.GetComponent<DefaultControlsBank>().data;
		}
	}
	
	static void LoadCurrent(BinaryReader r)
	{
		currentConfig = new UserControlsData(r);
	}
	
	public static void Init()
	{
		FileStream fs = null;
		
		try
		{
			// FileMode.Open throws FileNotFoundException when the file is absent, and the first
			// catch turns that into defaults without logging.
			fs = File.Open(Config.CURRENT_CONTROLS_FILE, FileMode.Open);
			BinaryReader r = new BinaryReader(fs);
			
			string h = r.ReadString();
			
			// A wrong header throws MissingFileHeader, which falls through to the general catch:
			// defaults are loaded and the message is logged.
			if(h != HEADER)
				throw new Save.MissingFileHeader("Wrong file header");
			
			ushort v = r.ReadUInt16();
			
			// Only controller version 0 is read here; the data block then checks its own version.
			switch(v)
			{
				case VERSION:
					LoadCurrent(r);
				break;
				
				default:
					throw new Save.NotSupportedVersion("Not supported controls version " + v);
			}
		}
		catch(FileNotFoundException) { LoadDefault(); }
		catch(Save.NotSupportedVersion)
		{
			Debug.LogWarning("Could not load Controls.bin. Default settings will be used");
			LoadDefault();
		}
		catch(Exception e)
		{
			LoadDefault();
			Debug.LogWarning(e.Message);
		}
		finally
		{
			// The stream is closed on every path. currentConfig is assigned only once a full block
			// has been read, so a failed read leaves the defaults in place.
			if(fs != null)
				fs.Close();
		}
	}
	
	public static void SaveCurrent()
	{
		FileStream fs = null;
		
		try
		{
            // Creates any missing directories first. File.Create then replaces any existing file.
            IOUtil.CheckPathAndCreate(Config.CURRENT_CONTROLS_FILE);
			fs = File.Create(Config.CURRENT_CONTROLS_FILE);

            BinaryWriter w = new BinaryWriter(fs);
			
			w.Write(HEADER);
			w.Write(VERSION);

			// Must come after the header and version, because Init reads those before the data
			// block.
			UserControlsController.currentConfig.Write(w);

		}
		catch(Exception e) { Debug.LogWarning(e); }
		finally { if(fs != null) fs.Close(); }
	}

	[Serializable]
	public class UserControlsData
	{
		/// <summary>
		/// Version of the data block. The stream constructor also accepts 4 and throws
		/// NotSupportedVersion for any other value, which Init turns into defaults.
		/// </summary>
		const ushort					VERSION							= 6;

		public EInputScheme inputScheme;
		public KeyCode halt;
		public KeyCode play;
		public KeyCode movementMode;
		public KeyCode charge;
		public KeyCode fallback;
		public KeyCode rotate;
		public KeyCode zoomIn;
		public KeyCode zoomOut;
		public KeyCode detachAttachSkirmishers;
		public KeyCode mergeUnmergeDivision;
		public KeyCode retreat;
		public KeyCode viewMode;
		public KeyCode mountDismount;
		public KeyCode holdFire;
		public KeyCode missionInfo;
		public KeyCode up;
		public KeyCode down;
		public KeyCode left;
		public KeyCode right;
		public bool chargeOnRDC;
		public float leftMouseDoubleClickDelay = 1f;
		public float leftMouseLongPressDelay = 1f;
	
		public UserControlsData(UserControlsData cloneObject)
		{
			this.inputScheme		= cloneObject.inputScheme;
			this.halt				= cloneObject.halt;
			this.play				= cloneObject.play;
			this.movementMode		= cloneObject.movementMode;
			this.charge				= cloneObject.charge;
			this.fallback			= cloneObject.fallback;
			this.rotate				= cloneObject.rotate;
			this.zoomIn				= cloneObject.zoomIn;
			this.zoomOut			= cloneObject.zoomOut;
			this.detachAttachSkirmishers		= cloneObject.detachAttachSkirmishers;
			this.mergeUnmergeDivision		= cloneObject.mergeUnmergeDivision;
			this.retreat			= cloneObject.retreat;
			this.viewMode			= cloneObject.viewMode;
			this.mountDismount		= cloneObject.mountDismount;
			this.holdFire			= cloneObject.holdFire;
			this.missionInfo		= cloneObject.missionInfo;
			this.up					= cloneObject.up;
			this.down				= cloneObject.down;
			this.left				= cloneObject.left;
			this.right				= cloneObject.right;
			this.chargeOnRDC		= cloneObject.chargeOnRDC;
			this.leftMouseDoubleClickDelay = cloneObject.leftMouseDoubleClickDelay;
			this.leftMouseLongPressDelay = cloneObject.leftMouseLongPressDelay;
		}
		
		public UserControlsData(BinaryReader r)
		{
			ushort v = r.ReadUInt16();
			
			switch(v)
			{
				case 4: LoadV4(r);
				break;
				case VERSION: LoadCurrent(r);
				break;
				default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + v);
			}
		}

		/// <summary>
		/// Version-4 layout is the input scheme, the 15 action keys, then the two delays. The four
		/// direction keys and chargeOnRDC are not stored in it, so they are taken from the prefab
		/// defaults, which loads the prefab during the read.
		/// </summary>
		void LoadV4(BinaryReader r)
		{
            inputScheme = (EInputScheme)r.ReadInt32();
			halt					= (KeyCode)r.ReadInt32();
			play					= (KeyCode)r.ReadInt32();
			movementMode			= (KeyCode)r.ReadInt32();
			charge					= (KeyCode)r.ReadInt32();
			fallback				= (KeyCode)r.ReadInt32();
			rotate					= (KeyCode)r.ReadInt32();
			zoomIn					= (KeyCode)r.ReadInt32();
			zoomOut					= (KeyCode)r.ReadInt32();
			detachAttachSkirmishers			= (KeyCode)r.ReadInt32();
			mergeUnmergeDivision			= (KeyCode)r.ReadInt32();
			retreat					= (KeyCode)r.ReadInt32();
			viewMode				= (KeyCode)r.ReadInt32();
			mountDismount			= (KeyCode)r.ReadInt32();
			holdFire				= (KeyCode)r.ReadInt32();
			missionInfo				= (KeyCode)r.ReadInt32();
			
			UserControlsData d		= UserControlsController.DefaultData;
			
			up						= d.up;
			down					= d.down;
			left					= d.left;
			right					= d.right;
			chargeOnRDC				= d.chargeOnRDC;
			leftMouseDoubleClickDelay = r.ReadSingle();
			leftMouseLongPressDelay = r.ReadSingle();
		}

		/// <summary>
		/// Current layout is the input scheme, 19 keys, chargeOnRDC, then the two delays. Write
		/// must keep this exact order.
		/// </summary>
		void LoadCurrent(BinaryReader r)
		{
			inputScheme = (EInputScheme)r.ReadInt32();

			halt					= (KeyCode)r.ReadInt32();
			play					= (KeyCode)r.ReadInt32();
			movementMode			= (KeyCode)r.ReadInt32();
			charge					= (KeyCode)r.ReadInt32();
			fallback				= (KeyCode)r.ReadInt32();
			rotate					= (KeyCode)r.ReadInt32();
			zoomIn					= (KeyCode)r.ReadInt32();
			zoomOut					= (KeyCode)r.ReadInt32();
			detachAttachSkirmishers			= (KeyCode)r.ReadInt32();
			mergeUnmergeDivision			= (KeyCode)r.ReadInt32();
			retreat					= (KeyCode)r.ReadInt32();
			viewMode				= (KeyCode)r.ReadInt32();
			mountDismount			= (KeyCode)r.ReadInt32();
			holdFire				= (KeyCode)r.ReadInt32();
			missionInfo				= (KeyCode)r.ReadInt32();
			up						= (KeyCode)r.ReadInt32();
			down					= (KeyCode)r.ReadInt32();
			left					= (KeyCode)r.ReadInt32();
			right					= (KeyCode)r.ReadInt32();
			chargeOnRDC				= r.ReadBoolean();
			leftMouseDoubleClickDelay = r.ReadSingle();
			leftMouseLongPressDelay = r.ReadSingle();
		}

		/// <summary>
		/// Writes version 6 followed by the fields in LoadCurrent's order, with enums stored as
		/// ints.
		/// </summary>
		public void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			
            w.Write((int)inputScheme);
			w.Write((int)halt);
			w.Write((int)play);
			w.Write((int)movementMode);
			w.Write((int)charge);
			w.Write((int)fallback);
			w.Write((int)rotate);
			w.Write((int)zoomIn);
			w.Write((int)zoomOut);
			w.Write((int)detachAttachSkirmishers);
			w.Write((int)mergeUnmergeDivision);
			w.Write((int)retreat);
			w.Write((int)viewMode);
			w.Write((int)mountDismount);
			w.Write((int)holdFire);
			w.Write((int)missionInfo);
			w.Write((int)up);
			w.Write((int)down);
			w.Write((int)left);
			w.Write((int)right);
			w.Write(chargeOnRDC);
			w.Write(leftMouseDoubleClickDelay);
			w.Write(leftMouseLongPressDelay);
		}
	}
}
