fx_version 'cerulean'
game 'gta5'

files { 'settings.ini' }

client_script 'TelleRen-Tazed.Client.net.dll'
server_script 'TelleRen-Tazed.Server.net.dll'
