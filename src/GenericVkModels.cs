using System;

/// <summary>
/// general containers for desirealizing requests
/// </summary>
 
//Users.get request reply container
[Serializable]
public class UsersGetResponseContainer
{
	/// <summary>
	/// Field names must match the JSON keys of the reply.
	/// </summary>
	public Users[] response;
}

[Serializable]
public class Users
{
	public string id; 
	public string first_name;  
	public string last_name;  
	public City city;  
	public string photo_50;
}
[Serializable]
public class City
{
	public string id; 
	public string title; 
}

//wrapperclass for response, for example about error
[Serializable]
public class ErrorContainer
{
	public Error error; 
}
//error from request, used to discrime response
[Serializable]
public class Error
{
	public string error_code;
	public string error_msg;
}
